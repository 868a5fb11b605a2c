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
            grid.DataBindingComplete += delegate
            {
                if (grid.Columns.Contains("ClubCardTable"))
                    grid.Columns["ClubCardTable"].Visible = false;
            };

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Top;
            buttons.Height = 32;
            buttons.Controls.Add(from);
            buttons.Controls.Add(to);
            AddButton(buttons, "Period", delegate { ShowLog(true); });
            AddButton(buttons, "All", delegate { ShowLog(false); });
            AddButton(buttons, "Edit", delegate { EditSelected(); });
            AddButton(buttons, "Clear", delegate { ClearLog(); });
            AddButton(buttons, "Export", delegate { ExportLog(); });

            Controls.Add(grid);
            Controls.Add(buttons);
            ShowLog(false);
        }

        private static void AddButton(Control bar, string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.Click += click;
            bar.Controls.Add(button);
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
            grid.DataSource = new List<ClubCardLogEntity>(entries);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
                ShowLog(period);
            base.OnVisibleChanged(e);
        }

        [EventSubscription("LogUpdated", Thread = ThreadOption.UserInterface)]
        public void LogUpdated(object sender, EventArgs e)
        {
            ShowLog(period);
        }

        private void EditSelected()
        {
            if (grid.CurrentRow == null)
                return;
            ClubCard card = sm.Find<ClubCard>(((ClubCardLogEntity)grid.CurrentRow.DataBoundItem).CardId);
            EditCard(this, new DataEventArgs<Card>(card));
            if (card != null && card.Changed)
            {
                sm.Update(card);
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
            grid.SelectAll();
            Export(this, new DataEventArgs<DataObject>(grid.GetClipboardContent()));
        }
    }
}
