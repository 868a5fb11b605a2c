/*
 * Builds the main window in code: the scan history fills the client area under a File, Tools and
 * Help menu. Menu clicks go to the controller that the container injects. A reader item is ticked
 * only when the controller's select call returns true, and the two setting switches start from the
 * saved settings. ToolsMenu and History are exposed so the root work item can place command items
 * in Tools and register the history view.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.Practices.ObjectBuilder;
using Pelrinex.Properties;
using Pelrinex.VeriScan;

namespace Pelrinex
{
    /// <summary>
    /// Main window: the scan history and the menu with the reader choice, the settings switches
    /// and the command sites.
    /// </summary>
    public class PelrinexForm : Form
    {
        /// <summary>
        /// Read once, at construction; the initial ticks come from it.
        /// </summary>
        private Settings cfg = Settings.Open();
        private PelrinexController controller;
        private MenuStrip menu = new MenuStrip();
        private ToolStripMenuItem readerMenu = new ToolStripMenuItem("Reader");
        private ToolStripMenuItem toolsMenu = new ToolStripMenuItem("Tools");
        private HistoryControl historyControl = new HistoryControl();

        [CreateNew]
        public PelrinexController Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        internal ToolStripMenuItem ToolsMenu { get { return toolsMenu; } }
        internal HistoryControl History { get { return historyControl; } }

        public PelrinexForm()
        {
            Text = "Pelrinex";
            Width = 800;
            Height = 600;

            ToolStripMenuItem fileMenu = new ToolStripMenuItem("File");
            // The keyboard item must stay at index 0 and the serial submenu at index 1, because
            // CheckReader reads them by position.
            readerMenu.DropDownItems.Add(new ToolStripMenuItem(Resources.Keyboard, null, delegate(object s, EventArgs e)
            {
                if (controller.SelectKeyboard()) CheckReader((ToolStripMenuItem)s);
            }));
            ToolStripMenuItem serialMenu = new ToolStripMenuItem(Resources.SerialComm);
            // Ports are listed once, at construction, so a port that appears later is not offered
            // until the window is built again.
            foreach (string port in SerialPort.GetPortNames())
            {
                serialMenu.DropDownItems.Add(new ToolStripMenuItem(port, null, delegate(object s, EventArgs e)
                {
                    if (controller.SelectSerialport(((ToolStripMenuItem)s).Text)) CheckReader((ToolStripMenuItem)s);
                }));
            }
            readerMenu.DropDownItems.Add(serialMenu);

            // CheckOnClick flips the tick itself; the controller is only told of the click.
            ToolStripMenuItem writeToLog = new ToolStripMenuItem("Write to log", null, delegate { controller.WriteToLog_Clicked(); });
            writeToLog.CheckOnClick = true;
            writeToLog.Checked = cfg.WriteToLog;
            ToolStripMenuItem splash = new ToolStripMenuItem("Splash screen");
            splash.CheckOnClick = true;
            splash.Checked = cfg.ShowSplashScreen;
            // Click is raised after CheckOnClick has flipped Checked, so the new state is passed.
            splash.Click += delegate { controller.SwitchSplash(splash.Checked); };
            fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
                readerMenu, writeToLog, splash, new ToolStripSeparator(),
                new ToolStripMenuItem("Exit", null, delegate { Close(); }) });

            ToolStripMenuItem helpMenu = new ToolStripMenuItem("Help");
            helpMenu.DropDownItems.Add(new ToolStripMenuItem("Help", null, delegate { controller.ShowHelp(); }));
            helpMenu.DropDownItems.Add(new ToolStripMenuItem("About", null, delegate { controller.ShowAbout(); }));
            menu.Items.AddRange(new ToolStripItem[] { fileMenu, toolsMenu, helpMenu });

            historyControl.Dock = DockStyle.Fill;
            // The history is added before the menu, so the menu docks first at the top and the
            // fill takes the rest.
            Controls.Add(historyControl);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // With null, the item the settings name is ticked, and the keyboard is ticked when
            // ReadingDevice is empty.
            CheckReader(null);
        }

        /// <summary>
        /// Marks the reader in use: the clicked item, or at start the one the settings name.
        /// </summary>
        private void CheckReader(ToolStripMenuItem chosen)
        {
            ToolStripMenuItem keyboard = (ToolStripMenuItem)readerMenu.DropDownItems[0];
            // For example, chosen null with an empty ReadingDevice ticks the keyboard; chosen a
            // port item ticks only that port and clears the keyboard.
            keyboard.Checked = chosen == keyboard || (chosen == null && cfg.ReadingDevice == String.Empty);
            foreach (ToolStripMenuItem port in ((ToolStripMenuItem)readerMenu.DropDownItems[1]).DropDownItems)
                port.Checked = chosen == port || (chosen == null && cfg.ReadingDevice == port.Text);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Called whether or not a handler cancelled the close.
            controller.Closing();
        }
    }
}
