/*
 * Builds one Autofac container on the first resolve, from the modules in this assembly and in the
 * entry assembly, and serves every later resolve from that container.
 */
using Autofac;

namespace App.Core.Utilities.Dependencies;

public static class Dependency
{
    private static readonly object SyncRoot = new();

    private static IContainer? _container;

    public static T Resolve<T>()
    {
        if (_container == null)
        {
            lock (SyncRoot)
            {
                // A second check inside the lock keeps two threads that both saw null from each
                // building a container.
                if (_container == null)
                {
                    var builder = new ContainerBuilder();
                    builder.RegisterAssemblyModules(typeof(Dependency).Assembly);
                    builder.RegisterAssemblyModules(System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetCallingAssembly());
                    _container = builder.Build();
                }
            }
        }

        return _container.Resolve<T>();
    }
}
