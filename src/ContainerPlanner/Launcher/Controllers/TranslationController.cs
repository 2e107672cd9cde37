/*
 * Keeps the translations file current by comparing an MD5 hex hash of the installed file with the
 * version string the server reports for it. The comparison is made once and cached, and Install
 * overwrites the file with the server's copy.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace ContainerPlanner.Launcher.Controllers
{
    public sealed class TranslationController
    {
        private ApplicationController application;
        /// <summary>
        /// Null until the first NeedUpdate call, so RequireAdminRights and the later check share
        /// one server query.
        /// </summary>
        private bool? requireUpdate;

        public TranslationController(ApplicationController application)
        {
            this.application = application;
        }

        public bool NeedUpdate()
        {
            if (!this.requireUpdate.HasValue)
            {
                var serverVersion = application.Server.GetTranslationsVersion();
                var installedVersion = GetInstalledTranslationsVersion();

                // The comparison is ordinal and case-sensitive. A missing or unreadable file gives
                // null, which differs from any non-null server answer.
                this.requireUpdate = !string.Equals(installedVersion, serverVersion, StringComparison.Ordinal);
            }

            return this.requireUpdate.Value;
        }

        public string GetInstalledTranslationsVersion()
        {
            if (!File.Exists(Paths.TranslationsFilePath))
            {
                return null;
            }

            try
            {
                using (var infile = File.Open(Paths.TranslationsFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var md5 = new MD5CryptoServiceProvider())
                {
                    // BitConverter produces pairs such as "9E-10-7D", and removing the dashes
                    // leaves uppercase hex such as "9E107D".
                    return BitConverter.ToString(md5.ComputeHash(infile)).Replace("-", "");
                }
            }
            catch
            {
                return null;
            }
        }

        public async Task Install()
        {
            var translationsResponse = await application.Server.Client.DownloadData("downloads/download/?id=translations.lng", "Downloaden vertalingen");
            File.WriteAllBytes(Paths.TranslationsFilePath, translationsResponse);
        }

        internal bool RequireAdminRights()
        {
            return this.NeedUpdate();
        }
    }
}
