/*
 * Keeps the local casco file in step with the server by comparing signatures. The installed
 * signature is read once, at construction, from the gzip-compressed XML file. The server's
 * signature is fetched the first time it is needed and then cached. Install downloads and
 * overwrites the file only when the server reports a non-empty signature that differs, and
 * whenever it writes a new file it discards the license data.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using System.Xml.Linq;
using System.IO.Compression;

namespace ContainerPlanner.Launcher.Controllers
{
    public sealed class CascoController
    {
        private ApplicationController application;
        /// <summary>
        /// Null when the file is missing or unreadable, and null differs from any non-empty server
        /// signature.
        /// </summary>
        private string installedSignature;
        private string serverSignature;

        public CascoController(ApplicationController application)
        {
            this.application = application;

            this.installedSignature = this.GetInstalledSignature();
        }

        /// <summary>
        /// HTTP 200 writes the new file, and 304 Not Modified leaves everything as it is. Any other
        /// status throws with its number and name; for example, a 404 gives "(404 NotFound)".
        /// </summary>
        public async Task Install(string license)
        {
            if (!ServerHasDifferentSignature(license))
            {
                return;
            }

            var cascosResponse = await application.Server.Client.Download(Urls.GetCascos(license), "Downloaden casco updates");
            switch (cascosResponse.Item1)
            {
                case HttpStatusCode.OK:
                    // License data is removed whenever new cascos are written, so it has to be
                    // downloaded again afterwards.
                    application.License.RemoveLicenseData();
                    File.WriteAllBytes(Paths.CascosFilePath, cascosResponse.Item2);
                    break;

                case HttpStatusCode.NotModified:
                    break;

                default:
                    throw new Exception(string.Format("Error downloading casco configuration: ({0} {1})", (int)cascosResponse.Item1, cascosResponse.Item1.ToString()));
            }
        }

        private void InitializeServerSignature(string license)
        {
            // Fetched at most once while the result is non-null; a null answer is requested again
            // on the next call.
            if (serverSignature == null)
            {
                serverSignature = application.Server.GetCascoSignature(license);
            }
        }

        private bool ServerHasDifferentSignature(string license)
        {
            this.InitializeServerSignature(license);

            // An empty server signature counts as nothing to update, even when no file is
            // installed.
            return !string.IsNullOrEmpty(serverSignature) && 
                serverSignature != this.installedSignature;
        }

        public bool RequireAdminRights(string license)
        {
            // Without a license key the server is not queried, and admin rights are reported as
            // required.
            if (string.IsNullOrEmpty(license))
            {
                return true;
            }

            return ServerHasDifferentSignature(license);
        }

        private string GetInstalledSignature()
        {
            if (!File.Exists(Paths.CascosFilePath))
            {
                return null;
            }

            try
            {
                using (var infile = File.Open(Paths.CascosFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new GZipStream(infile, CompressionMode.Decompress))
                {
                    var document = XDocument.Load(reader);
                    // Expects a root element with a Signature child. If that child is missing, the
                    // resulting exception is caught below and the file is treated as not
                    // installed.
                    return document.Root.Element("Signature").Value;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Two instances are equal when their Version strings match ordinally (case-sensitive) and
        /// their Revision numbers are the same.
        /// </summary>
        private sealed class CascoVersion : IEquatable<CascoVersion>
        {
            public CascoVersion()
            {
            }

            public CascoVersion(string version, int revision)
            {
                this.Version = version;
                this.Revision = revision;
            }

            public string Version { get; set; }
            public int Revision { get; set; }

            public bool Equals(CascoVersion other)
            {
                if (!string.Equals(this.Version, other.Version, StringComparison.Ordinal))
                {
                    return false;
                }

                if (this.Revision != other.Revision)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
