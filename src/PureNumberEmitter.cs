/*
 * Turns raw card numbers from the PureNumberEmitter parser into ClubCard results returned through
 * e.Second. The number, hashed first when ComputeHash is set, is looked up in storage. An unknown
 * number yields an unsaved, invalid card with a CardNotFound message, while a known card is
 * checked, updated and committed.
 */
#region Using directives

using System;
using Microsoft.Practices.CompositeUI;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;

using System.IO.Ports;
using log4net;
using Pelrinex.Data;
using System.Data.DLinq;
using System.Linq;
using System.Linq.Expressions;
using Pelrinex.Properties;

#endregion

namespace Pelrinex {
	/// <summary>
	/// gestisce l'evento di nuova carta letta
	/// emettendo l'evento di nuova carta
	/// valida od invalida
	/// </summary>
	[Service]
	public class PureNumberEmitter {
		
		#region private fields
		private Pelrinex.Properties.Settings cfg = Pelrinex.Properties.Settings.Open();
		private Data.IStorageManager sm = StorageManager.SelectStorage();
		#endregion

		[EventSubscription("ParserType:PureNumberEmitter")]
		public void CreateClubCard(object sender, MessageEventArgs<string, Card> e) {
			string id = cfg.ComputeHash ? Card.ComputeHash(e.First) : e.First;
			ClubCard cc = sm.Find<ClubCard>(id);
			if (cc == null) {
				cc = new ClubCard();
				cc.Id = id;
				cc.Created = DateTime.Now;
				cc.SystemMessage = Resources.CardNotFound;
				cc.Active = true;
				cc.LastAccess = DateTime.Now;
				cc.Valid = false; cc.SystemMessageColor = System.Drawing.Color.Firebrick;
			}
			else {
				cc.Valid = false;
				// MinValue marks a card with no expiry date. Expiry is checked before Active, so
				// an expired inactive card reports CardExpired. Only a card passing both checks
				// becomes valid and has its last access time shifted into PrevAccess.
				if (cc.ExpirationDate != DateTime.MinValue
					&& cc.ExpirationDate < DateTime.Now) {
					cc.SystemMessage = Resources.CardExpired;
					cc.SystemMessageColor = System.Drawing.Color.Firebrick;
				}
				else if (cc.Active == false) {
					cc.SystemMessage = Resources.CardInactive;
					cc.SystemMessageColor = System.Drawing.Color.OrangeRed;
				}
				else {
					cc.Valid = true;
					cc.PrevAccess = cc.LastAccess;
					cc.LastAccess = DateTime.Now;
				}
				sm.Update(cc);
				sm.AcceptChanges();
			}
			e.Second = cc;
		}
	}
}
