/*
 * Work item that shows the card editor dialog for several subscribed topics. OnRunStarted creates
 * the shared editor form and the club card control, and registers the control under its
 * AccessibleName. Each handler then raises UpdateCardInView so the control loads the card, shows
 * that control in deckWorkspace1, opens the dialog modally and acts on MyDialogResult. Handlers
 * differ in what an OK result does: store and commit, add, or only flag the card as changed.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;

using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using Microsoft.Practices.CompositeUI.UIElements;
using Microsoft.Practices.CompositeUI.Commands;


using log4net;
using Pelrinex.Data;
using Pelrinex.Properties;

#endregion

namespace Pelrinex {
    public class OneCardEditorWorkItem : WorkItem {
        #region constants
        private readonly string wsindex = "deckWorkspace1";
        #endregion

        #region private fields
        private Pelrinex.Properties.Settings cfg = Pelrinex.Properties.Settings.Open();
        private OneCardEditorForm editor;
        private Data.IStorageManager sm = StorageManager.SelectStorage();

        /// <summary>
        /// Editor controls are keyed by AccessibleName but looked up by the card's runtime type
        /// name. A control's AccessibleName must therefore match that name, for a ClubCard
        /// "ClubCard", or the lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, System.Windows.Forms.UserControl> supported_types
            = new Dictionary<string, System.Windows.Forms.UserControl>();
        #endregion

        [EventPublication("event://CardEditor/UpdateCard", PublicationScope.WorkItem)]
        public event EventHandler<DataEventArgs<Card>> UpdateCardInView;

        #region events consumed
        /// <summary>
        /// lista eventi consumati:
        /// nuovo cliente da inserire?
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("event://Pelrinex/AddCard_2DB")]
        public void AddCard(object sender, MessageEventArgs<bool, Card> e) {
            // flag starts as the caller's value and changes only when the card is not stored, so a
            // card already present leaves the caller's answer as it was.
            bool flag = e.First;
            Card card = e.Second;
            try {
                if (sm.Find(card.Id, card.GetType()) == null) {
                    flag = false;//annulla chiamante
                    DialogResult dr = System.Windows.Forms.MessageBox.Show(
                        Resources.AddCardMessage
                        , Resources.CardNotFound
                        , MessageBoxButtons.YesNo
                        , MessageBoxIcon.Question);
                    if (DialogResult.Yes == dr) {
                        card.Valid = true;
                        sm.Add(card);
                        sm.AddToLog(card);
                        flag = true;//autorizza chiamante
                        // Hands the new card to the editor controller, whose Accept later commits
                        // storage changes and raises CardAdded_2DB.
                        editor.Controller.NewCard = new DataEventArgs<Card>(card);
                    }
                }
            } catch (Exception) {
            } finally {
                // Written in finally so the caller gets a result even when a step throws and the
                // catch ignores it.
                e.First = flag;
            }
        }

        [EventSubscription("event://Pelrinex/EditCard")]
        public void FindAndEditCard(object sender, DataEventArgs<Card> e) {
            // Edits the stored copy found by id and type, not the instance in the event. Only an
            // OK result writes it back, commits, and asks subscribers to reload it through the
            // global ReloadCard topic. A card not found in storage opens no dialog.
            Card card = sm.Find(e.Data.Id, e.Data.GetType());
            if (card != null) {
                UpdateCardInView(this, new DataEventArgs<Card>(card));
                Workspaces[wsindex].Show(supported_types[e.Data.GetType().Name]);
                editor.ShowDialog();
                if (editor.MyDialogResult == DialogResult.OK) {
                    sm.Update(card);
                    sm.AcceptChanges();
                    EventTopics["event://CardEditor/ReloadCard"].Fire(this, new DataEventArgs<Card>(card), this, PublicationScope.Global);
                }
            }
        }

        [EventSubscription("event://CardManager/ClubCardEditCard")]
        [EventSubscription("Log/EditCard")]
        public void EditCard(object sender, DataEventArgs<Card> e) {
            if (e.Data != null) {
                UpdateCardInView(this, e);
                Workspaces[wsindex].Show(supported_types[e.Data.GetType().Name]);
                // Storage is untouched here; the outcome reaches the sender only through Changed,
                // which ends true for OK and false for any other result.
                e.Data.Changed = false;
                editor.ShowDialog();
                if (editor.MyDialogResult == DialogResult.OK) {
                    e.Data.Changed = true;
                }
                else {
                    e.Data.Changed = false;
                }
            }
        }
        [EventSubscription("CardManager/CreateClubCard")]
        public void CreateCard(object sender, EventArgs ev) {
            // A blank card stamped with the current time; on OK it is added to storage but not
            // committed here.
            ClubCard card = new ClubCard();
            card.Created = DateTime.Now;
            DataEventArgs<Card> e = new DataEventArgs<Card>(card);
            UpdateCardInView(this, e);
            Workspaces[wsindex].Show(supported_types[e.Data.GetType().Name]);
            editor.ShowDialog();
            if (editor.MyDialogResult == DialogResult.OK) {
                sm.Add(e.Data);
            }
        }
        #endregion

    #region overrides
    protected override void OnRunStarted() {
            base.OnRunStarted();
            this.editor = this.Items.AddNew<OneCardEditorForm>();
            UserControl control = this.Items.AddNew<ClubCardEditorControl>();
            this.supported_types.Add(control.AccessibleName, control);
        }
        #endregion
    }
}
