/*
 * Registers TenantService as one shared instance, so all its callers use one Refit client.
 */
using App.Core.Features.Tenant.Services;
using Autofac;

namespace App.Core.Features.Tenant;

internal sealed class TenantModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<TenantService>().AsSelf().SingleInstance();
    }
}
