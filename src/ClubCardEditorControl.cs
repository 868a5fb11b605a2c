/*
 * Edits one club card inside the card editor dialog. UpdateCard fills the fields from the card it
 * receives and keeps a clone, and photos grabbed through the controller go into that clone. When
 * the control lands in a OneCardEditorForm it hooks the form's Accepting event. Apply then copies
 * every field and the clone's photo into the card and passes the card to the controller, so a
 * photo grabbed and then cancelled is never applied. A card with an empty Id counts as new: only
 * then is the Id editable, and it is checked against the store when focus leaves the field.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using Microsoft.Practices.ObjectBuilder;

namespace Pelrinex
{
    /// <summary>
    /// Edits one club card; the fields go into the card only when the editor closes with OK, and
    /// a new card's Id is refused when it is already stored.
    /// </summary>
    public class ClubCardEditorControl : UserControl
    {
        private ClubCardEditorController controller;
        private ClubCard card;
        /// <summary>
        /// Receives grabbed images; PhotoChanged compares against this exact instance, so only this
        /// editor's clone refreshes the picture.
        /// </summary>
        private ClubCard photoCard;
        private bool isNew;
        /// <summary>
        /// Set by CancelValidating so that Cancel can leave a new card's Id box without the store
        /// check holding focus; cleared again for each card.
        /// </summary>
        private bool cancelValidating;
        /// <summary>
        /// The form whose Accepting event is already hooked.
        /// </summary>
        private OneCardEditorForm form;

        private TextBox id = new TextBox();
        private TextBox firstName = new TextBox();
        private TextBox lastName = new TextBox();
        private DateTimePicker birthdate = new DateTimePicker();
        private ComboBox gender = new ComboBox();
        private TextBox address = new TextBox();
        private TextBox category = new TextBox();
        private DateTimePicker expirationDate = new DateTimePicker();
        private CheckBox active = new CheckBox();
        private TextBox comments = new TextBox();
        private PictureBox photo = new PictureBox();
        private TableLayoutPanel layout = new TableLayoutPanel();

        [CreateNew]
        public ClubCardEditorController Controller
        {
            set { controller = value; }
        }

        public ClubCardEditorControl()
        {
            AccessibleName = "ClubCard";
            layout.Dock = DockStyle.Fill;
            layout.ColumnCount = 2;
            // The check box stands for a missing date: when it is unchecked, Apply stores null.
            birthdate.ShowCheckBox = true;
            expirationDate.ShowCheckBox = true;
            gender.DropDownStyle = ComboBoxStyle.DropDownList;
            // Items keep the order of the Genders list, and Apply stores the selected index, so
            // the order must match the GenderType values.
            gender.Items.AddRange(new ClubCard().Genders);
            comments.Multiline = true;
            comments.Height = 60;
            photo.Size = new System.Drawing.Size(160, 120);
            photo.SizeMode = PictureBoxSizeMode.Zoom;
            photo.BorderStyle = BorderStyle.FixedSingle;
            Button grab = new Button();
            grab.Text = "Photo";
            grab.Click += delegate { controller.GrabImage(photoCard); };
            id.Validating += id_Validating;

            AddRow("Id", id);
            AddRow("First name", firstName);
            AddRow("Last name", lastName);
            AddRow("Birthdate", birthdate);
            AddRow("Gender", gender);
            AddRow("Address", address);
            AddRow("Category", category);
            AddRow("Expires", expirationDate);
            AddRow("Active", active);
            AddRow("Comments", comments);
            AddRow("Photo", photo);
            AddRow(String.Empty, grab);
            Controls.Add(layout);
        }

        private void AddRow(string label, Control field)
        {
            Label text = new Label();
            text.Text = label;
            if (!(field is PictureBox) && !(field is Button))
                field.Width = 300;
            layout.Controls.Add(text);
            layout.Controls.Add(field);
        }

        [EventSubscription("event://CardEditor/UpdateCard")]
        public void UpdateCard(object sender, DataEventArgs<Card> e)
        {
            card = (ClubCard)e.Data;
            photoCard = card.Clone();
            isNew = String.IsNullOrEmpty(card.Id);
            cancelValidating = false;

            id.Text = card.Id;
            // A stored card's Id is fixed; id_Validating also checks only new cards.
            id.ReadOnly = !isNew;
            firstName.Text = card.FirstName;
            lastName.Text = card.LastName;
            birthdate.Checked = card.Birthdate.HasValue;
            // The picker needs a value even when it is unchecked; today is shown and is ignored by
            // Apply.
            birthdate.Value = card.Birthdate ?? DateTime.Today;
            // An empty gender selects the first item. Otherwise the stored text is parsed as a
            // GenderType name or number and its value is used as the index, so "2" selects the
            // third item.
            gender.SelectedIndex = card.Gender == String.Empty
                ? 0 : (int)Enum.Parse(typeof(Card.GenderType), card.Gender);
            address.Text = card.Address;
            category.Text = card.Category;
            expirationDate.Checked = card.ExpirationDate.HasValue;
            expirationDate.Value = card.ExpirationDate ?? DateTime.Today;
            active.Checked = card.Active;
            comments.Text = card.Comments;
            photo.Image = card.Image;
        }

        [EventSubscription("event://ClubCardEditor/PhotoChanged")]
        public void PhotoChanged(object sender, DataEventArgs<Card> e)
        {
            // Reference comparison: an image grabbed for another editor's clone is ignored.
            if (e.Data == photoCard)
                photo.Image = photoCard.Image;
        }

        [EventSubscription("CancelValidating")]
        public void CancelValidating(object sender, EventArgs e)
        {
            cancelValidating = true;
        }

        private void id_Validating(object sender, CancelEventArgs e)
        {
            // Cancelling the event keeps focus in the Id box until an Id the controller accepts is
            // typed.
            if (isNew && !cancelValidating && !controller.ValidateNewCard(id.Text))
                e.Cancel = true;
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            OneCardEditorForm parentForm = FindForm() as OneCardEditorForm;
            // OnParentChanged fires on every re-parenting; comparing with the stored form hooks
            // Accepting only once per form.
            if (parentForm != null && parentForm != form)
            {
                form = parentForm;
                form.Accepting += delegate { Apply(); };
            }
        }

        private void Apply()
        {
            card.Id = id.Text;
            card.FirstName = firstName.Text;
            card.LastName = lastName.Text;
            // Only the date part is stored, so the time of day in the picker is dropped.
            card.Birthdate = birthdate.Checked ? birthdate.Value.Date : (DateTime?)null;
            // The index is stored as text, so the third item gives "2", which UpdateCard parses
            // back.
            card.Gender = gender.SelectedIndex.ToString();
            card.Address = address.Text;
            card.Category = category.Text;
            card.ExpirationDate = expirationDate.Checked ? expirationDate.Value.Date : (DateTime?)null;
            card.Active = active.Checked;
            card.Comments = comments.Text;
            // The clone's image, so a photo grabbed during this edit is kept only on OK.
            card.Image = photoCard.Image;
            controller.UpdateModel(card);
        }
    }
}
