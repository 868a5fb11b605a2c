/*
 * Answers the driver-license parser event by building a club card from the message's first value
 * and looking up a stored card by its id. It decides whether that card is valid and which message
 * and colour to show, then hands the card back in the event's Second slot.
 */
using System;
using System.Linq;

using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;


namespace Pelrinex.CardEmitters
{
    [Service]
    public class DriverLicenseEmitter
    {
        Properties.Settings cfg = Properties.Settings.Open();
        Data.IStorageManager sm = Data.StorageManager.SelectStorage();

        [EventSubscription("ParserType:DriverLicenseEmitter")]
        public void CreateClubCard(object sender, MessageEventArgs<string, Card> e)
        {
            ClubCard c = (ClubCard)AamvaEmitter.EmitCard(e.First);
            var clubCard = sm.Find<ClubCard>(c.Id);

            // An unknown card is returned marked invalid with a not-found message, and it is never
            // saved to storage.
            if (clubCard == null)
            {
                clubCard = c;
                clubCard.Created = DateTime.Now;
                clubCard.SystemMessage = Properties.Resources.CardNotFound;
                clubCard.Active = true;
                clubCard.LastAccess = DateTime.Now;
                clubCard.Valid = false;
                clubCard.SystemMessageColor = System.Drawing.Color.Firebrick;
            }
            else
            {
                clubCard.Valid = false;

                // Expiry is checked before inactivity, so an expired inactive card shows the
                // expired message. A MinValue date counts as having no expiry.
                if (clubCard.ExpirationDate != null && clubCard.ExpirationDate != DateTime.MinValue &&
                    clubCard.ExpirationDate < DateTime.Now)
                {
                    clubCard.SystemMessage = Properties.Resources.CardExpired;
                    clubCard.SystemMessageColor = System.Drawing.Color.Firebrick;
                }
                else if (!clubCard.Active)
                {
                    clubCard.SystemMessage = Properties.Resources.CardInactive;
                    clubCard.SystemMessageColor = System.Drawing.Color.OrangeRed;

                }
                else
                {
                    clubCard.Valid = true;
                    // Only a valid card gets its access times shifted: the old last access becomes
                    // the previous access.
                    clubCard.PrevAccess = clubCard.LastAccess;
                    clubCard.LastAccess = DateTime.Now;
                }
                
                sm.Update(clubCard);
                sm.AcceptChanges();
            }

            e.Second = clubCard;
            
        }
    }
}
