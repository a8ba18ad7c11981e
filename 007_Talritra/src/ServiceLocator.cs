/*
 * Holds one application-wide service provider, built from a registration callback supplied by the
 * caller. ConfigureServices must run before GetService, which otherwise dereferences a null
 * Provider; calling it again replaces the provider.
 */
using System;

using Microsoft.Extensions.DependencyInjection;

namespace Talritra
{
    public static class ServiceLocator
    {
        public static IServiceProvider Provider { get; private set; }

        public static void ConfigureServices(Action<ServiceCollection> configureAction = null)
        {
            ServiceCollection serviceCollection = new ServiceCollection();
            configureAction?.Invoke(serviceCollection);
            Provider = serviceCollection.BuildServiceProvider();
        }

        public static T GetService<T>()
        {
            // GetRequiredService throws when T is not registered, instead of returning null.
            return Provider.GetRequiredService<T>();
        }
    }
}
