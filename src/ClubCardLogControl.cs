/*
 * Shows the visit log in a read-only grid bound to a list copied from the storage: either every
 * entry, or those between the two picked days. The period field remembers the last choice.
 * Becoming visible, a LogUpdated or table-update event, an edit and a clear all repeat the same
 * query. Edit finds the card of the selected entry and saves and accepts it if the editor changed
 * it. Clear empties the log and accepts at once. Export publishes the grid's clipboard content
 * with header text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using Pelrinex.Data;

namespace Pelrinex
{
    /// <summary>
    /// Grid of the visit log, all entries or those between two days, with Edit, Clear and Export.
    /// </summary>
    public class ClubCardLogControl : UserControl
    {
        private IStorageManager sm = StorageManager.SelectStorage();
        private DataGridView grid = new DataGridView();
        private DateTimePicker from = new DateTimePicker();
        private DateTimePicker to = new DateTimePicker();
        /// <summary>
        /// False until Period is pressed, so the first showing lists every entry.
        /// </summary>
        private bool period;

        [EventPublication("Log/EditCard")]
        public event EventHandler<DataEventArgs<Card>> EditCard;

        [EventPublication("Log/Export/ClubCard")]
        public event EventHandler<DataEventArgs<DataObject>> Export;

        public ClubCardLogControl()
        {
            AccessibleName = "ClubCard";
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.ReadOnly = true;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            // Runs after each bind and hides the column of that name whenever the bound list
            // produces it.
            grid.DataBindingComplete += delegate
            {
                if (grid.Columns.Contains("ClubCardTable"))
                    grid.Columns["ClubCardTable"].Visible = false;
            };

            Controls.Add(grid);
            FlowLayoutPanel buttons = EditorForms.Toolbar(this);
            buttons.Controls.Add(from);
            buttons.Controls.Add(to);
            EditorForms.AddButton(buttons, "Period", delegate { ShowLog(true); });
            EditorForms.AddButton(buttons, "All", delegate { ShowLog(false); });
            EditorForms.AddButton(buttons, "Edit", delegate { EditSelected(); });
            EditorForms.AddButton(buttons, "Clear", delegate { ClearLog(); });
            EditorForms.AddButton(buttons, "Export", delegate { ExportLog(); });
        }

        /// <summary>
        /// Lists all entries, or with period those from the first day to the end of the second.
        /// </summary>
        private void ShowLog(bool period)
        {
            this.period = period;
            IEnumerable<ClubCardLogEntity> entries = period
                ? sm.ClubCardLogTable(from.Value.Date, to.Value.Date.AddDays(1).AddSeconds(-1))
                : sm.ClubCardLogTable();
            // The entries are copied into a list for the grid to bind to, so later storage changes
            // show only after the next ShowLog.
            grid.DataSource = new List<ClubCardLogEntity>(entries);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
                ShowLog(period);
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Both subscriptions are delivered on the UI thread, where the grid may be touched.
        /// </summary>
        [EventSubscription("LogUpdated", Thread = ThreadOption.UserInterface)]
        [EventSubscription("event://CardManager/UpdateTable", Thread = ThreadOption.UserInterface)]
        public void LogUpdated(object sender, EventArgs e)
        {
            ShowLog(period);
        }

        private void EditSelected()
        {
            if (grid.CurrentRow == null)
                return;
            // The bound item of the row is the log entity, and its CardId finds the card.
            ClubCard card = sm.Find<ClubCard>(((ClubCardLogEntity)grid.CurrentRow.DataBoundItem).CardId);
            EditCard(this, new DataEventArgs<Card>(card));
            if (card != null && card.Changed)
            {
                sm.Update(card);
                // The change is accepted here at once, with no OK step.
                sm.AcceptChanges();
                ShowLog(period);
            }
        }

        private void ClearLog()
        {
            sm.ClubCardLog_Clear();
            sm.AcceptChanges();
            ShowLog(period);
        }

        private void ExportLog()
        {
            // SelectAll first, so the clipboard content covers every row and not just the current
            // one.
            grid.SelectAll();
            Export(this, new DataEventArgs<DataObject>(grid.GetClipboardContent()));
        }
    }
}
