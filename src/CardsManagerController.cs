/*
 * Controller that commits or discards pending storage changes and raises a globally published
 * UpdateTable event so other parts can refresh.
 */
using System;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;

namespace Pelrinex
{
    public class CardsManagerController : Controller
    {
        Properties.Settings cfg = Properties.Settings.Open();
        Data.IStorageManager sm = Data.StorageManager.SelectStorage();

        [EventPublication("event://CardManager/UpdateTable", PublicationScope.Global)]
        public event EventHandler<EventArgs> UpdateTable;

        public CardsManagerController()
        {
            
        }

        public void Accept()
        {
            sm.AcceptChanges();
        }

        public void Cancel()
        {
            sm.RejectChanges();
        }

        internal void Update()
        {
            // The handlers receive null instead of event args, so they must not read them.
            UpdateTable(this, null);
        }
    }
}
