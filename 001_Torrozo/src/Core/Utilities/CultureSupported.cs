using System.Globalization;

namespace Torrozo.Core.Utilities
{
    public static class CultureSupported
    {
        /// <summary>
        /// Switches the culture the framework's texts and formats follow, on every thread.
        /// </summary>
        public static void UpdateCoreCultureResource(string culture)
        {
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(culture);
        }
    }
}
