/*
 * Main window: a details list of log entries and a tray icon, both handed to the static
 * FreshServices when the form loads. On load it checks the licence, and only if that succeeds does
 * it send the printer list and start the push socket client. Closing stops that client and hides
 * the tray icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FreshPrinter
{
    public class MainForm : Form
    {
        ListView listViewLog = new ListView();
        NotifyIcon notifyIcon = new NotifyIcon();

        public MainForm()
        {
            Text = "FreshPrinter " + Consts.VERSION;
            ClientSize = new Size(700, 400);

            // The icons are added in this order so that a log entry's StateImageIndex of 0, 1 or 2
            // shows information, warning or error.
            ImageList stateImages = new ImageList();
            stateImages.Images.Add(SystemIcons.Information);
            stateImages.Images.Add(SystemIcons.Warning);
            stateImages.Images.Add(SystemIcons.Error);

            listViewLog.Dock = DockStyle.Fill;
            listViewLog.View = View.Details;
            listViewLog.StateImageList = stateImages;
            // Column order matters: the description ends up in SubItems[2], which the tests read.
            listViewLog.Columns.Add("Zeit");
            listViewLog.Columns.Add("Titel");
            listViewLog.Columns.Add("Beschreibung");
            Controls.Add(listViewLog);

            notifyIcon.Icon = SystemIcons.Application;
            notifyIcon.Text = Text;
            notifyIcon.Visible = true;

            Load += MainForm_Load;
            FormClosing += MainForm_FormClosing;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // The logger is set before CheckLic because the calls below write to it.
            FreshServices.log = new Logging(listViewLog);
            FreshServices.NotifyIcon = notifyIcon;
            if (FreshServices.CheckLic(FreshServices.log))
            {
                FreshServices.SendPrinters(FreshServices.log);
                FreshServices.StartSocketClient();
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            FreshServices.StopSocketClient();
            notifyIcon.Visible = false;
        }
    }
}
