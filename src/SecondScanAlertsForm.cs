/*
 * Shows a window listing each card scanned two or more times today, one row per card. Every time
 * the form becomes visible it reads today's log entries from the storage picked by
 * StorageManager.SelectStorage, groups them by card id and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Pelrinex.Data;

namespace Pelrinex
{
    /// <summary>
    /// Lists the cards that today's log holds more than once, with how often and when last.
    /// </summary>
    public class SecondScanAlertsForm : Form
    {
        private IStorageManager sm = StorageManager.SelectStorage();
        private ListView list = new ListView();

        public SecondScanAlertsForm()
        {
            Text = "Alerts";
            Width = 600;
            Height = 400;
            list.View = View.Details;
            list.FullRowSelect = true;
            list.Dock = DockStyle.Fill;
            list.Columns.Add("Card", 200);
            list.Columns.Add("Name", 200);
            list.Columns.Add("Scans", 60);
            list.Columns.Add("Last", 120);
            Controls.Add(list);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Refreshes on every show, not just the first, so reopening the form picks up scans
            // logged in between.
            if (Visible)
                UpdateView();
            base.OnVisibleChanged(e);
        }

        private void UpdateView()
        {
            Dictionary<string, List<ClubCardLogEntity>> cards = new Dictionary<string, List<ClubCardLogEntity>>();
            DateTime today = DateTime.Today;
            // Asks for midnight through 23:59:59 today; e.g. card 42 logged at 09:10 and 14:05
            // gives one row with 2 scans and 14:05 as the last time.
            foreach (ClubCardLogEntity entry in sm.ClubCardLogTable(today, today.AddDays(1).AddSeconds(-1)))
            {
                if (!cards.ContainsKey(entry.CardId))
                    cards.Add(entry.CardId, new List<ClubCardLogEntity>());
                cards[entry.CardId].Add(entry);
            }
            list.Items.Clear();
            foreach (List<ClubCardLogEntity> scans in cards.Values)
            {
                if (scans.Count < 2)
                    continue;
                // The latest entry is found by comparing Time rather than by position, and its
                // name fields are the ones shown.
                ClubCardLogEntity last = scans[0];
                foreach (ClubCardLogEntity scan in scans)
                    if (scan.Time > last.Time) last = scan;
                list.Items.Add(new ListViewItem(new string[] {
                    last.CardId, String.Format("{0} {1}", last.FirstName, last.LastName).Trim(),
                    scans.Count.ToString(), last.Time.ToLongTimeString() }));
            }
        }
    }
}
