/*
 * Lays out the session-history screen: a details list filling the left and, docked right, a photo,
 * a text panel and an Add button. The Controller property, marked CreateNew, receives a
 * HistoryController and hands it this control. UpdateView then redraws the list from its
 * HistoryCollection, storing each Card in the row's Tag, and selecting a row fills the side panel
 * from that Tag. The Add button passes the selected index to the controller's AddCard.
 */
using System;
using System.Windows.Forms;
using Microsoft.Practices.ObjectBuilder;

namespace Pelrinex.VeriScan
{
    /// <summary>
    /// Main screen: the cards scanned in this session, newest first, each with its message in its
    /// colour, and the selected card's photo and details.
    /// </summary>
    public class HistoryControl : UserControl
    {
        public class HistoryItem
        {
            private readonly Card _card;
            private readonly DateTime _time = DateTime.Now;

            public HistoryItem(Card card)
            {
                _card = card;
            }

            public Card Card { get { return _card; } }
            public DateTime Time { get { return _time; } }
        }

        private HistoryController controller;
        private ListView list = new ListView();
        private PictureBox photo = new PictureBox();
        private Label details = new Label();
        private Button add = new Button();

        [CreateNew]
        public HistoryController Controller
        {
            set
            {
                // UpdateView and the Add button both call the controller, so they fail on a null
                // reference until this setter has run.
                controller = value;
                controller.Control = this;
            }
        }

        public HistoryControl()
        {
            list.View = View.Details;
            list.FullRowSelect = true;
            list.MultiSelect = false;
            list.HideSelection = false;
            list.Dock = DockStyle.Fill;
            list.Columns.Add("Time", 140);
            list.Columns.Add("Card", 220);
            list.Columns.Add("Valid", 50);
            list.Columns.Add("Message", 200);
            list.SelectedIndexChanged += delegate { ShowSelected(); };

            Panel side = new Panel();
            side.Dock = DockStyle.Right;
            side.Width = 260;
            photo.Dock = DockStyle.Top;
            photo.Height = 200;
            photo.SizeMode = PictureBoxSizeMode.Zoom;
            details.Dock = DockStyle.Fill;
            add.Text = "Add";
            add.Dock = DockStyle.Bottom;
            add.Click += delegate
            {
                // -1 means no row is selected; MultiSelect is off, so index 0 of the selection is
                // the only one.
                controller.AddCard(list.SelectedIndices.Count > 0 ? list.SelectedIndices[0] : -1);
            };
            // Docked controls are laid out from the last added to the first, so the button and
            // photo claim the bottom and top before details fills the rest.
            side.Controls.Add(details);
            side.Controls.Add(photo);
            side.Controls.Add(add);

            Controls.Add(list);
            Controls.Add(side);
        }

        internal ListView List { get { return list; } }

        public void UpdateView()
        {
            list.BeginUpdate();
            list.Items.Clear();
            foreach (HistoryItem item in controller.HistoryCollection)
            {
                Card card = item.Card;
                ListViewItem row = new ListViewItem(new string[] {
                    item.Time.ToString(), card.ToString(), card.Valid.ToString(), card.SystemMessage });
                row.ForeColor = card.SystemMessageColor;
                row.Tag = card;
                list.Items.Add(row);
            }
            list.EndUpdate();
            if (list.Items.Count > 0)
                list.Items[0].Selected = true;
            // Called again after the selection so the panel is also emptied when the list has no
            // rows.
            ShowSelected();
        }

        private void ShowSelected()
        {
            // The as cast gives null for a Card that is not a ClubCard, so such rows show no photo
            // or details.
            ClubCard card = list.SelectedItems.Count > 0 ? list.SelectedItems[0].Tag as ClubCard : null;
            photo.Image = card == null ? null : card.Image;
            details.Text = card == null ? String.Empty : String.Format(
                "Id: {0}\nName: {1}\nBirthdate: {2:d}\nGender: {3}\nAddress: {4}\nCategory: {5}\n" +
                "Expires: {6:d}\nActive: {7}\nPrevious access: {8}\nComments: {9}",
                card.Id, card.FullName, card.Birthdate, card.Gender, card.Address, card.Category,
                card.ExpirationDate, card.Active, card.PrevAccess, card.Comments);
        }
    }
}
