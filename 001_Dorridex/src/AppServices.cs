/*
 * Each property reads the Xamarin.Forms DependencyService on every access, so callers always get
 * the implementation registered at that moment.
 */
using Dorridex.Services;
using Xamarin.Forms;

namespace Dorridex
{
    /// <summary>
    /// The platform's registered services.
    /// </summary>
    public static class AppServices
    {
        public static IParseService Parse
        {
            get { return DependencyService.Get<IParseService>(); }
        }

        public static IPlatformServices Platform
        {
            get { return DependencyService.Get<IPlatformServices>(); }
        }
    }
}
