/*
 * Holds a card that was just added to storage until the user confirms or abandons it. Accept
 * commits the pending storage changes and announces the card globally, Cancel drops it, and
 * CancelValidating signals the work item to stop validating.
 */
#region Using directives

using Microsoft.Practices.CompositeUI;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using Microsoft.Practices.CompositeUI.SmartParts;

using log4net;
using Pelrinex.Data;
using Pelrinex.Properties;

#endregion

namespace Pelrinex {
	public class OneCardEditorController : Controller {
		/// <summary>
		/// Pending card, set through NewCard by OneCardEditorWorkItem.AddCard; null means nothing
		/// awaits confirmation.
		/// </summary>
		DataEventArgs<Card> newbie;

		#region Collection of concrete Card handlers [optional]
		private Pelrinex.Properties.Settings cfg = Pelrinex.Properties.Settings.Open();
		private Data.IStorageManager sm = StorageManager.SelectStorage();
		#endregion

		public DataEventArgs<Card> NewCard { set { this.newbie = value; } }
		public void Accept() {
			if (newbie != null) {
				sm.AcceptChanges();
				//comunica al deck della nuova card inserrita
				WorkItem.EventTopics["event://CardAdded_2DB"].Fire(this, newbie, WorkItem, PublicationScope.Global);
				newbie = null;
			}
		}
		public void Cancel() { this.newbie = null; }

		internal void CancelValidating() {
			WorkItem.EventTopics["CancelValidating"].Fire(this, null, WorkItem, PublicationScope.WorkItem);
		}
	}
}
