/*
 * Builds the server routes. All are relative, so they resolve against the client's base address,
 * and each carries the licence key as an escaped query value.
 */
using System;

namespace ContainerPlanner.Launcher
{
    public static class Urls
    {
        public static string ValidateLicense(string license) => WithLicense("api/launcher/validatelicense", license);
        public static string GetTargetVersion(string license) => WithLicense("api/launcher/targetversion", license);
        public static string GetCascoSignature(string license) => WithLicense("api/launcher/cascosignature", license);
        public static string DownloadApplication(string license) => WithLicense("downloads/application", license);
        public static string DownloadDatabase(string license) => WithLicense("downloads/database", license);
        public static string GetCascos(string license) => WithLicense("downloads/cascos", license);
        public static string GetLicenseData(string license) => WithLicense("downloads/licensedata", license);

        private static string WithLicense(string route, string license)
        {
            // For example, the key AB CD on downloads/database gives
            // downloads/database?license=AB%20CD. A null key makes EscapeDataString throw.
            return $"{route}?license={Uri.EscapeDataString(license)}";
        }
    }
}
