/*
 * Records each created card newest-first and lets the view re-publish one by index: the card goes
 * to a database-add topic, then to the reload and edit topics if handlers leave the flag true.
 * Control must be set before any card event, because CardCreated calls the view without checking
 * it.
 */
using System.Collections.Generic;

using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using Microsoft.Practices.CompositeUI.SmartParts;

using Pelrinex.Data;

namespace Pelrinex.VeriScan
{
	public class HistoryController : Controller
	{
		List<HistoryControl.HistoryItem> _history = new List<HistoryControl.HistoryItem>();
		HistoryControl _control;

		public HistoryControl Control
		{
			set { _control = value; }
		}

		[EventSubscription("event://ClubCardCreated", Thread = ThreadOption.UserInterface)]
		public void CardCreated(object sender, DataEventArgs<Card> e)
		{
			_history.Insert(0, new HistoryControl.HistoryItem(e.Data));
			_control.UpdateView();
		}

		public IEnumerable<HistoryControl.HistoryItem> HistoryCollection
		{
			get { return _history; }
		}

		internal void AddCard(int index)
		{
			// Out-of-range or negative indices do nothing.
			if(0<=index && _history.Count > index)
			{
				MessageEventArgs<bool,Card> fire = new MessageEventArgs<bool, Card>(true, _history[index].Card);

				WorkItem.EventTopics["event://Pelrinex/AddCard_2DB"].Fire(this, fire, WorkItem, PublicationScope.Global);
				if(fire.First)
				{
					// Sends fire.Second, which a handler may have replaced.
					DataEventArgs<Card> f = new DataEventArgs<Card>(fire.Second);

					WorkItem.EventTopics["Pelrinex/Reload"].Fire(this, f, WorkItem, PublicationScope.Global);
					WorkItem.EventTopics["event://Pelrinex/EditCard"].Fire(this, f, WorkItem, PublicationScope.Global);
				}
			}
		}
	}
}
