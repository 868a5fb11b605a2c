/*
 * Starts the application: an optional splash, then the root work item, then the message loop on
 * the shell. Run builds the services, the shell and the child work items. OnRunStarted registers
 * the Tools menu as a site before reading the command map, because each mapping adds a menu item
 * to a named site and wires its Click to a named command. The child work items run after the shell
 * and its sites exist.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Pelrinex.CardEmitters;

namespace Pelrinex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            AboutForm splash = null;
            if (Properties.Settings.Open().ShowSplashScreen)
            {
                splash = new AboutForm();
                splash.Show();
                // Refresh paints the splash at once, because no message loop is running yet while
                // the work item builds.
                splash.Refresh();
            }
            PelrinexWorkItem root = new PelrinexWorkItem();
            root.Run();
            if (splash != null)
                splash.Close();
            // Added before Application.Run, so the filter sees every message the loop handles.
            Application.AddMessageFilter(root.MessageFilter);
            Application.Run(root.Shell);
        }
    }

    /// <summary>
    /// Root work item: the services, the shell with its menu sites and command map, and the child
    /// work items.
    /// </summary>
    public class PelrinexWorkItem : WorkItem
    {
        internal const string CommandMapFile = "Pelrinex.commands.xml";

        internal PelrinexForm Shell { get; private set; }
        internal IMessageFilter MessageFilter { get; private set; }

        protected override void OnRunStarted()
        {
            base.OnRunStarted();
            Services.AddNew<SortingService>();
            Services.AddNew<PureNumberEmitter>();
            Services.AddNew<DriverLicenseEmitter>();

            Shell = Items.AddNew<PelrinexForm>();
            Items.Add(Shell.History);
            UIExtensionSites.RegisterSite("Tools", Shell.ToolsMenu.DropDownItems);
            // The command map is read from the application folder; if the file is missing,
            // File.OpenRead throws and startup stops.
            using (Stream file = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CommandMapFile)))
            {
                CommandMap map = (CommandMap)new XmlSerializer(typeof(CommandMap)).Deserialize(file);
                foreach (Mapping mapping in map.Mapping)
                {
                    ToolStripMenuItem item = new ToolStripMenuItem(mapping.Label);
                    // Sites are looked up by the name in the mapping; Tools is the only site
                    // registered here.
                    UIExtensionSites[mapping.Site].Add(item);
                    Commands[mapping.CommandName].AddInvoker(item, "Click");
                }
            }

            WorkItems.AddNew<CardsManagerWorkItem>().Run();
            WorkItems.AddNew<OneCardEditorWorkItem>().Run();
            WorkItems.AddNew<LogWorkItem>().Run();
            WorkItems.AddNew<AlertsWorkItem>().Run();
            MessageFilter = new FormMessageFilter(Shell, this);
        }

        [EventSubscription("event://Exit")]
        public void SaveSettings(object sender, EventArgs e)
        {
            // Saves the settings when the broker publishes the Exit event.
            Properties.Settings.Open().Save();
        }
    }
}
