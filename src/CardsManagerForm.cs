using System;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.WinForms;
using Microsoft.Practices.ObjectBuilder;

namespace Pelrinex
{
    /// <summary>
    /// Dialog of the cards manager: the card type's control in deckWorkspace1, OK writes the table
    /// back and accepts it, Cancel rejects what was not accepted.
    /// </summary>
    public class CardsManagerForm : Form
    {
        private CardsManagerController controller;

        [CreateNew]
        public CardsManagerController Controller
        {
            set { controller = value; }
        }

        public CardsManagerForm()
        {
            Text = "Cards";
            Width = 800;
            Height = 500;
            EditorForms.Workspace(this);
            Controls.Add(EditorForms.ButtonBar(this, delegate
            {
                controller.Accept();
                controller.Update();
            }, delegate { controller.Cancel(); }));
        }
    }

    static class EditorForms
    {
        /// <summary>
        /// A row of buttons along the top of a view.
        /// </summary>
        internal static FlowLayoutPanel Toolbar(Control view)
        {
            FlowLayoutPanel bar = new FlowLayoutPanel();
            bar.Dock = DockStyle.Top;
            bar.Height = 32;
            view.Controls.Add(bar);
            return bar;
        }

        internal static void AddButton(Control bar, string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.Click += click;
            bar.Controls.Add(button);
        }

        /// <summary>
        /// The dialog's deckWorkspace1, filling it, where the work item shows the card type's
        /// control.
        /// </summary>
        internal static void Workspace(Form form)
        {
            DeckWorkspace deckWorkspace1 = new DeckWorkspace();
            deckWorkspace1.Name = "deckWorkspace1";
            deckWorkspace1.Dock = DockStyle.Fill;
            form.Controls.Add(deckWorkspace1);
        }

        /// <summary>
        /// OK and Cancel at the bottom of a dialog; each runs its action and closes the dialog with
        /// its result.
        /// </summary>
        internal static Panel ButtonBar(Form form, MethodInvoker ok, MethodInvoker cancel)
        {
            Panel bar = new Panel();
            bar.Dock = DockStyle.Bottom;
            bar.Height = 36;
            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.Left = 8;
            okButton.Top = 6;
            okButton.Click += delegate
            {
                ok();
                form.DialogResult = DialogResult.OK;
            };
            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Left = 90;
            cancelButton.Top = 6;
            cancelButton.CausesValidation = false;
            cancelButton.Click += delegate
            {
                cancel();
                form.DialogResult = DialogResult.Cancel;
            };
            bar.Controls.Add(okButton);
            bar.Controls.Add(cancelButton);
            return bar;
        }
    }
}
