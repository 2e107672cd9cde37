/*
 * Keeps the licence key, read once from the licence file (empty when there is none), and the
 * licence data file beside it. A new key is saved only after the dialog returns OK and the server
 * accepts it. The data file is written only when its download succeeds.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContainerPlanner.Launcher.Dialogs;

namespace ContainerPlanner.Launcher.Controllers
{
    public class LicenseController
    {
        private ApplicationController application;

        public string LicenseKey { get; private set; }

        public bool HaveLicenseData => File.Exists(Paths.LicenseDataFilePath);

        public LicenseController(ApplicationController application)
        {
            this.application = application;
            LicenseKey = File.Exists(Paths.LicenseFilePath) ? File.ReadAllText(Paths.LicenseFilePath).Trim() : string.Empty;
        }

        public bool ActivateLicenseKey()
        {
            // Offline, no dialog is shown and the key stays as it was.
            if (!application.Server.Connected)
            {
                return false;
            }

            using (var form = new LicenseForm())
            {
                if (form.ShowDialog(Form.ActiveForm) != DialogResult.OK || !application.Server.ValidateLicense(form.LicenseKey))
                {
                    return false;
                }

                // The folders are created first, so the write cannot fail on a missing directory.
                Paths.CreateMissingPaths();
                File.WriteAllText(Paths.LicenseFilePath, form.LicenseKey);
                LicenseKey = form.LicenseKey;
                return true;
            }
        }

        public async Task DownloadLicenseData()
        {
            var data = await application.Server.Client.DownloadData(Urls.GetLicenseData(LicenseKey), "Downloaden licentie gegevens");
            Paths.CreateMissingPaths();
            File.WriteAllBytes(Paths.LicenseDataFilePath, data);
        }

        public void RemoveLicenseData()
        {
            if (HaveLicenseData)
            {
                File.Delete(Paths.LicenseDataFilePath);
            }
        }

        public bool RequireAdminRights()
        {
            // True when either the key or the data file is missing.
            return string.IsNullOrEmpty(LicenseKey) || !HaveLicenseData;
        }
    }
}
