/*
 * A CompositeUI work item that keeps a log of created cards and lets the user view and export it.
 * When it starts, it creates the log form and a club card log control, indexing the control by its
 * AccessibleName. When a ClubCardCreated event arrives and WriteToLog is enabled, it reloads the
 * card from storage as a ClubCard, appends it to the log and raises LogUpdated. The ViewLog
 * command shows the control registered for the configured card type, and the export subscription
 * writes the event's data to a file the user chooses.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.UIElements;
using Microsoft.Practices.CompositeUI.Utility;
using CompositeUI = Microsoft.Practices.CompositeUI;

using Pelrinex.Data;

namespace Pelrinex
{
    public class LogWorkItem : WorkItem
    {
        private IStorageManager sm = Data.StorageManager.SelectStorage();
        private Properties.Settings cfg = Properties.Settings.Open();
        private Dictionary<String, UserControl> supported_types
            = new Dictionary<string,UserControl>();

        [EventPublication("LogUpdated")]
        public event EventHandler LogUpdated ;
        private LogForm log_form ;

        protected override void OnRunStarted()
        {
            base.OnRunStarted();
            // log_form and supported_types are filled only here, so ViewLog depends on the work
            // item having been run first.
            log_form = Items.AddNew<LogForm>();
            UserControl cclc = Items.AddNew<ClubCardLogControl>();
            // Keyed by AccessibleName so ViewLog can find it through cfg.CardType; a second
            // control with the same name would make Dictionary.Add throw.
            supported_types.Add(cclc.AccessibleName, cclc);
        }

        [EventSubscription("event://ClubCardCreated")]
        public void WriteToLog(Object sender, DataEventArgs<Card> e)
        {
            if (!cfg.WriteToLog) return;
            // The card is reloaded by id as a ClubCard; when Find returns null, nothing is logged
            // and LogUpdated is not raised.
            ClubCard card = sm.Find<ClubCard>(e.Data.Id);
            if (card != null)
            {
                sm.AddToLog(card);
                // Subscribers receive null event args.
                LogUpdated(this, null);
            }
        }

        [CommandHandler("ViewLog")]
        public void ViewLog(Object sender, EventArgs e)
        {
            // Throws KeyNotFoundException when cfg.CardType names no registered control.
            Workspaces["deckWorkspace1"].Show(supported_types[cfg.CardType]);
            log_form.Show();
        }

        [EventSubscription("Log/Export/ClubCard")]
        public void ExportLog(Object sender, DataEventArgs<DataObject> e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.RestoreDirectory = true;
            dlg.SupportMultiDottedExtensions = true;
            dlg.Filter = Pelrinex.Properties.Resources.ExtFilter;
			dlg.OverwritePrompt = true;
            dlg.DefaultExt = cfg.DefaultExt;

            String filter = dlg.Filter;
            String[] names = filter.Split('|');
            // Filter strings alternate description and pattern, so odd indexes hold patterns and
            // FilterIndex is 1-based; with "Text|*.txt|CSV|*.csv" and DefaultExt "csv", i=3
            // matches and FilterIndex becomes 3/2+1 = 2, and the first substring match wins.
            for (int i = 1; i < names.Length; i += 2)
                if (names[i].Contains(dlg.DefaultExt))
                {
                    dlg.FilterIndex = i/2 + 1;
                    break;
                }

            if (DialogResult.OK != dlg.ShowDialog())
                return;

			using (System.IO.StreamWriter outfile
				= new System.IO.StreamWriter(dlg.FileName))
			{
				// OutputFormat must name a TextDataFormat member, such as "CommaSeparatedValue";
				// Enum.Parse throws for any other value.
				TextDataFormat textFormat = (TextDataFormat)Enum.Parse(typeof(TextDataFormat), cfg.OutputFormat);
				String data = e.Data.GetText(textFormat);

				outfile.Write(data);
			}
        }

    }
}
