/*
 * Routes each loaded string to a card parser by publishing one of two parser events, then
 * announces the resulting card globally. A string no longer than a club card id that matches the
 * configured pattern goes to the club card emitter, and anything else goes to the driver license
 * emitter. The card is read back from args.Second after the publish returns, so it is whatever the
 * subscribers stored there.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using Pelrinex;
using Pelrinex.Data;

namespace Pelrinex
{
    [Service]
    public class SortingService
    {
        private Properties.Settings cfg = Properties.Settings.Open();

        [EventPublication("ParserType:PureNumberEmitter")]
        public event EventHandler<MessageEventArgs<String, Card>> CreateClubCard;

        [EventPublication("ParserType:DriverLicenseEmitter")]
        public event EventHandler<MessageEventArgs<String, Card>> CreateDriverLicense;

        [EventSubscription("event://DataLoaded")]
        public void CreateCardInstance(Object sender, DataEventArgs<String> e)
        {
            String str = e.Data;

            MessageEventArgs<String, Card> args
                = new MessageEventArgs<String, Card>(str);

            // Any exception from the pattern or from a handler is swallowed, so that input is
            // dropped without notice.
            try
            {
                // Input longer than a card id (ID_SIZE characters) never counts as a club card,
                // whatever the pattern matches.
                if (str.Length <= ClubCardEntity.ID_SIZE && Regex.Match(str, cfg.CardPattern).Success)
                {
                    CreateClubCard(this, args);
                    ClubCardCreated(this, new DataEventArgs<Card>(args.Second));
                }
                else
                {
                    CreateDriverLicense(this, args);
                    // Driver license cards are also published on the ClubCardCreated topic.
                    ClubCardCreated(this, new DataEventArgs<Card>(args.Second));
                }
            }
            catch (Exception)
            {
                return ;
            }

        }

        /// <summary>
        /// Global scope lets subscribers in any work item, such as LogWorkItem.WriteToLog, receive
        /// this event.
        /// </summary>
        [EventPublication("event://ClubCardCreated", PublicationScope.Global)]
        public event EventHandler<DataEventArgs<Card>> ClubCardCreated;
    }
}
