/*
 * When it starts, this work item creates the card manager dialog and registers the club card
 * editor control by its accessible name. The run command shows the control for the configured card
 * type, fires UpdateView to descendants, then opens the dialog.
 */
using System;
using System.Collections.Generic;

using Microsoft.Practices.ObjectBuilder;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.UIElements;
using Microsoft.Practices.CompositeUI.Commands;

namespace Pelrinex
{
    public class CardsManagerWorkItem : WorkItem
    {
        Properties.Settings cfg = Properties.Settings.Open();
        Data.IStorageManager sm = Data.StorageManager.SelectStorage();
        private readonly string wsindex = "deckWorkspace1";

        private CardsManagerForm editor;
        private Dictionary<string, System.Windows.Forms.UserControl> supported_types = 
            new Dictionary<string,System.Windows.Forms.UserControl>();

        protected override void OnRunStarted()
        {
            base.OnRunStarted();

            editor = Items.AddNew<CardsManagerForm>();

            var clubCardControl = Items.AddNew<ClubCardControl>();
            // Keys must be unique, because Add throws if the accessible name is already
            // registered.
            supported_types.Add(clubCardControl.AccessibleName, clubCardControl);
        }

        [CommandHandler( "RunCardsManager" )]
        public void ShowCardsManager( object sender, EventArgs e )
        {
            // Throws KeyNotFoundException if no control is registered for the configured card
            // type.
            Workspaces[wsindex].Show(supported_types[cfg.CardType]);

            EventTopics["event://CardManager/UpdateView"].Fire(this, null, this,
                Microsoft.Practices.CompositeUI.EventBroker.PublicationScope.Descendants);

           editor.ShowDialog();
        }
    }
}
