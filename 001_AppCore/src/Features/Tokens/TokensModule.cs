using App.Core.Features.Tokens.Handlers;
using App.Core.Features.Tokens.Services;
using App.Core.Utilities.Events.Interfaces;
using Autofac;

namespace App.Core.Features.Tokens;

internal sealed class TokensModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<TokenEventHandler>().As<IEventHandler>().SingleInstance();

        // One shared instance, so every caller reads the same stored token.
        builder.RegisterType<TokenService>().AsSelf().SingleInstance();
    }
}
