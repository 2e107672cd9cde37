/*
 * Asks whether to update now: Nu updaten or Enter closes the dialog with OK, and Later or Escape
 * closes it with Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ContainerPlanner.Launcher.Dialogs
{
    public class UpdateForm : Form
    {
        public UpdateForm()
        {
            var update = new Button { Text = "Nu updaten", Location = new Point(152, 46), Size = new Size(90, 23), DialogResult = DialogResult.OK };
            var later = new Button { Text = "Later", Location = new Point(248, 46), Size = new Size(80, 23), DialogResult = DialogResult.Cancel };

            ClientSize = new Size(340, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            // Both buttons carry a DialogResult, so either click closes the dialog without a
            // handler.
            AcceptButton = update;
            CancelButton = later;
            Controls.AddRange(new Control[] { new Label { Text = "Er is een nieuwe versie van ContainerPlanner beschikbaar. Wilt u nu updaten?", Location = new Point(12, 12), Size = new Size(316, 30) }, update, later });
        }
    }
}
