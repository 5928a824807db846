/*
 * Gives code outside dependency injection, such as DCApplication's constructor, access to services
 * registered with the MAUI host.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace FenvaTix.App.Base
{
    public static class ServiceHelper
    {
        public static T GetService<T>() => Current.GetService<T>();

        /// <summary>
        /// Read fresh from IPlatformApplication.Current on each access, never cached.
        /// </summary>
        public static IServiceProvider Current
        //use Maui's service provider
        #pragma warning disable CA1416
        { get => IPlatformApplication.Current.Services; }
        #pragma warning restore CA1416
    }
}
