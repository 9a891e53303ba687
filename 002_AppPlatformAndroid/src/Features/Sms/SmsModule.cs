/*
 * Registers the SMS event handler as an IEventHandler and SmsService as itself, both as single
 * instances, so the receiver and the callers share one table of pending requests.
 */
using App.Core.Utilities.Events.Interfaces;
using App.Platform.Android.Features.Sms.Handlers;
using App.Platform.Android.Features.Sms.Services;
using Autofac;

namespace App.Platform.Android.Features.Sms;

internal sealed class SmsModule : Module
{

    protected override void Load(ContainerBuilder builder)
    {

        builder.RegisterType<SmsEventHandler>()
               .As<IEventHandler>()
               .SingleInstance();

        builder.RegisterType<SmsService>()
               .AsSelf()
               .SingleInstance();

    }

}
