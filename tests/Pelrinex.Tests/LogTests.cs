/*
 * Drives the log window and the alerts command end to end through a started application, seeding
 * storage with cards and log entries first. Visit plants entries at chosen times by appending
 * through the storage and then rewriting the newest row's time, so ordering and period filters can
 * be checked against fixed days. OpenLog, Grid and CardIds then read what the window shows, and
 * each test asserts on the grid, the storage or the storage file. Dialogs that a click will open
 * are answered by handlers registered with Desk.Answer before that click.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Pelrinex.Data;
using Pelrinex.Properties;
using Xunit;

namespace Pelrinex.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Read once, so every planted time and the expected alert time share one base day.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// A visit logged now, then moved to the given time in the storage's log.
        /// </summary>
        private static void Visit(string id, DateTime time)
        {
            ClubCard card = new ClubCard();
            card.Id = id;
            Desk.Storage.AddToLog(card);
            // The log table is reached only through XmlStorageManager's private storage field, so
            // Desk.Storage must be that type; the entry just added is taken to be the table's last
            // row.
            ClubCardStorageDataSet data = (ClubCardStorageDataSet)typeof(XmlStorageManager)
                .GetField("storage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Desk.Storage);
            data.CardsLog.Rows[data.CardsLog.Rows.Count - 1]["Time"] = time;
            // Accepting changes makes the rewritten time the row's current value rather than a
            // pending edit.
            data.CardsLog.AcceptChanges();
        }

        internal static LogForm OpenLog(PelrinexWorkItem root)
        {
            // The command opens the window; taking the last LogForm picks the newest one if
            // another is already open.
            root.Commands["ViewLog"].Execute();
            return Application.OpenForms.OfType<LogForm>().Last();
        }

        private static DataGridView Grid(Form log)
        {
            // Single throws if the window holds no grid or more than one.
            return Desk.All(log).OfType<DataGridView>().Single();
        }

        private static string[] CardIds(Form log)
        {
            return Grid(log).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["CardId"].Value).ToArray();
        }

        [Fact]
        public void EntriesNewestFirstAllOrBetweenTwoDays()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Store("700");
            Desk.Store("701");
            // Planted out of order: three days back, half past eleven last night and midnight
            // today; the grid must list them newest first as 700, 701, 700.
            Visit("700", Today.AddDays(-3));
            Visit("701", Today.AddDays(-1).AddHours(23.5));
            Visit("700", Today);

            LogForm log = OpenLog(root);
            Assert.Equal(new[] { "700", "701", "700" }, CardIds(log));
            Assert.Equal("Roe", Grid(log).Rows[0].Cells["LastName"].Value);

            DateTimePicker[] days = Desk.All(log).OfType<DateTimePicker>().ToArray();
            // A period from yesterday to yesterday keeps the 23:30 entry and drops midnight today,
            // so the end day counts in whole.
            days[0].Value = Today.AddDays(-1);
            days[1].Value = Today.AddDays(-1);
            Desk.Click(log, "Period");
            Assert.Equal(new[] { "701" }, CardIds(log));

            Desk.Click(log, "All");
            // Back on all entries, a scan made while the window is open must appear at the top
            // without reopening it.
            Desk.Scan(root, "701");
            Assert.Equal(new[] { "701", "700", "701", "700" }, CardIds(log));
            log.Close();
        }

        [Fact]
        public void ARefusedScanIsLoggedAtTheScanTime()
        {
            PelrinexWorkItem root = Desk.Start();
            // The false argument stores an inactive card; its refused scan must still leave
            // exactly one log entry stamped at scan time.
            Desk.Store("705", false);

            Desk.Scan(root, "705");

            Assert.True(DateTime.Now - Assert.Single(Desk.Storage.ClubCardLogTable()).Time < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void AVisitWhoseCardWasDroppedStillShows()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Scan(root, "5555");
            // Handlers answer the scan's dialogs in the order they appear; the handler on the next
            // line serves the Add click.
            Desk.Answer(f => Desk.Click(f, "Yes"), f => Desk.Click(f, "Cancel"));
            Desk.Click(root.Shell.History, "Add");
            Desk.Answer(f => Desk.Click(f, "Cancel"));
            root.Commands["RunCardsManager"].Execute();
            LogForm log = OpenLog(root);
            Desk.Click(log, "All");

            // The entry stays, and every cell must still produce a formatted value.
            Assert.Equal(new[] { "5555" }, CardIds(log));
            foreach (DataGridViewRow row in Grid(log).Rows)
                foreach (DataGridViewCell cell in row.Cells)
                    Assert.NotNull(cell.FormattedValue);
            log.Close();
        }

        [Fact]
        public void EditOnAnEntryStoresTheCard()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Store("702");
            Visit("702", Today);
            LogForm log = OpenLog(root);

            // Registered before Edit is clicked; the third text box of the card dialog is taken to
            // hold the last name.
            Desk.Answer(f => { Desk.All(f).OfType<TextBox>().ElementAt(2).Text = "Fox"; Desk.Click(f, "OK"); });
            Desk.Click(log, "Edit");

            // The change must reach both the stored card and the storage file.
            Assert.Equal("Fox", Desk.Storage.Find<ClubCard>("702").LastName);
            Assert.Contains("<LastName>Fox</LastName>", File.ReadAllText(Desk.StorageFile));
            log.Close();
        }

        [Fact]
        public void ClearEmptiesTheLogAndItsFile()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Store("703");
            Visit("703", Today);
            LogForm log = OpenLog(root);

            Desk.Click(log, "Clear");

            Assert.Empty(CardIds(log));
            Assert.Equal(0, Desk.LogCount);
            // Clearing must also remove the log element from the storage file, not just empty the
            // grid.
            Assert.DoesNotContain("<CardsLog>", File.ReadAllText(Desk.StorageFile));
            log.Close();
        }

        [Theory]
        [InlineData("CommaSeparatedValue", "CardId,", "csv")]
        [InlineData("Html", "<TD>704</TD>", "html")]
        public void ExportWritesTheGridInTheConfiguredFormat(string format, string expected, string ext)
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Store("704");
            Visit("704", Today);
            LogForm log = OpenLog(root);
            // The settings are changed after the window opens, so Export must read them at click
            // time.
            string file = Path.Combine(Settings.Open().AppPath, "log." + ext);
            Settings.Open().OutputFormat = format;
            Settings.Open().DefaultExt = ext;
            string preselected = null;
            Desk.Answer(f =>
            {
                // The first box shows the preselected file filter, and the second takes the file
                // name.
                ComboBox[] boxes = Desk.All(f).OfType<ComboBox>().ToArray();
                preselected = boxes[0].Text;
                boxes[1].Text = file;
                Desk.Click(f, "Save");
            });
            try
            {
                Desk.Click(log, "Export");
            }
            finally
            {
                // Reset in finally, so later tests export as CSV even if Export throws.
                Settings.Open().OutputFormat = "CommaSeparatedValue";
                Settings.Open().DefaultExt = "csv";
                log.Close();
            }

            // The dialog's filter must name the configured extension, and the file must hold the
            // format's marker, compared without regard to case.
            Assert.Contains("*." + ext, preselected);
            Assert.Contains(expected, File.ReadAllText(file), StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void AlertsListCardsScannedMoreThanOnceToday()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Store("710");
            Desk.Store("711");
            // 710 has two visits today, so it is listed with count 2 and the later time; 711 has
            // one visit today and one yesterday, so only today's scans count and it is left out.
            Visit("710", Today);
            Visit("710", Today.AddSeconds(1));
            Visit("711", Today);
            Visit("711", Today.AddDays(-1));

            string[] rows = null;
            Desk.Answer(f =>
            {
                // Each alert row flattens to id, last name, count and time joined by '|'; the
                // dialog is closed once read.
                rows = Desk.All(f).OfType<ListView>().Single().Items.Cast<ListViewItem>()
                    .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
                f.Close();
            });
            root.Commands["Alerts"].Execute();

            Assert.Equal(new[] { "710|Roe|2|" + Today.AddSeconds(1).ToLongTimeString() }, rows);
        }
    }
}
