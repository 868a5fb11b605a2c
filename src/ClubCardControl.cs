/*
 * Shows the stored club cards in a grid bound to the table the storage returns, and raises broker
 * events for New and Edit. Reload rebinds the grid on a view update, a card added or a reload
 * event. UpdateTable hands the bound table back to the storage, including rows deleted in the
 * grid. Edit finds the card by the Id cell of the current row, publishes it for editing and writes
 * it back only if the card reports a change.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using Pelrinex.Data;

namespace Pelrinex
{
    /// <summary>
    /// Grid of the stored club cards, with New and Edit; a row deleted in the grid takes its log
    /// entries with it when the manager accepts.
    /// </summary>
    public class ClubCardControl : UserControl
    {
        private IStorageManager sm = StorageManager.SelectStorage();
        private DataGridView grid = new DataGridView();

        [EventPublication("CardManager/CreateClubCard")]
        public event EventHandler CreateClubCard;

        [EventPublication("event://CardManager/ClubCardEditCard")]
        public event EventHandler<DataEventArgs<Card>> EditClubCard;

        public ClubCardControl()
        {
            AccessibleName = "ClubCard";
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;

            Controls.Add(grid);
            FlowLayoutPanel buttons = EditorForms.Toolbar(this);
            EditorForms.AddButton(buttons, "New", delegate { CreateClubCard(this, EventArgs.Empty); });
            EditorForms.AddButton(buttons, "Edit", delegate { EditSelected(); });
        }

        [EventSubscription("event://CardManager/UpdateView")]
        [EventSubscription("event://CardAdded_2DB")]
        [EventSubscription("Pelrinex/Reload")]
        public void Reload(object sender, EventArgs e)
        {
            grid.DataSource = sm.ClubCardTable();
        }

        [EventSubscription("event://CardManager/UpdateTable")]
        public void UpdateTable(object sender, EventArgs e)
        {
            // The cast gives null before any Reload has bound a table, and the update is then
            // skipped.
            DataTable table = grid.DataSource as DataTable;
            if (table != null)
                sm.Update(table);
        }

        private void EditSelected()
        {
            if (grid.CurrentRow == null)
                return;
            // The Id cell is read as a string, so a value of any other type reaches Find as null.
            ClubCard card = sm.Find<ClubCard>(grid.CurrentRow.Cells["Id"].Value as string);
            // The subscribers run before the event call returns, so Changed already reflects what
            // the editor did; a card that was not found or not changed is not written.
            EditClubCard(this, new DataEventArgs<Card>(card));
            if (card != null && card.Changed)
                sm.Update(card);
        }
    }
}
