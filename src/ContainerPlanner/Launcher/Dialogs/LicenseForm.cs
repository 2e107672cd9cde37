/*
 * Asks for a licence key. OK closes the dialog only when the trimmed key is not empty; otherwise a
 * red hint appears and the dialog stays open. Annuleren or Escape closes it with Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ContainerPlanner.Launcher.Dialogs
{
    public class LicenseForm : Form
    {
        private readonly TextBox keyBox = new TextBox { Location = new Point(12, 32), Size = new Size(316, 20) };
        private readonly Label message = new Label { Location = new Point(12, 60), Size = new Size(316, 20), ForeColor = Color.Red };

        public LicenseForm()
        {
            var ok = new Button { Text = "OK", Location = new Point(172, 86) };
            var cancel = new Button { Text = "Annuleren", Location = new Point(253, 86), DialogResult = DialogResult.Cancel };
            // OK has no DialogResult of its own, so this handler alone decides whether the dialog
            // closes.
            ok.Click += (sender, args) =>
            {
                if (LicenseKey.Length == 0)
                {
                    message.Text = "Vul een licentie sleutel in.";
                }
                else
                {
                    DialogResult = DialogResult.OK;
                }
            };

            Text = "Licentie activeren";
            ClientSize = new Size(340, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { new Label { Text = "Voer uw licentie sleutel in:", Location = new Point(12, 12), AutoSize = true }, keyBox, message, ok, cancel });
        }

        /// <summary>
        /// The key is trimmed, so a key of only spaces counts as empty, and the trimmed text is
        /// what the caller receives.
        /// </summary>
        public string LicenseKey => keyBox.Text.Trim();
    }
}
