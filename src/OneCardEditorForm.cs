using System;
using System.Windows.Forms;
using Microsoft.Practices.ObjectBuilder;

namespace Pelrinex
{
    /// <summary>
    /// Dialog of the card editor: the card type's editor in deckWorkspace1; MyDialogResult tells
    /// the work item how the last ShowDialog ended.
    /// </summary>
    public class OneCardEditorForm : Form
    {
        private DialogResult myDialogResult;

        [CreateNew]
        public OneCardEditorController Controller { get; set; }

        public DialogResult MyDialogResult { get { return myDialogResult; } }

        /// <summary>
        /// Raised by OK before the controller accepts, so the editor puts its fields into the card.
        /// </summary>
        internal event EventHandler Accepting;

        public OneCardEditorForm()
        {
            Text = "Card";
            Width = 560;
            Height = 520;
            EditorForms.Workspace(this);
            Controls.Add(EditorForms.ButtonBar(this, delegate
            {
                myDialogResult = DialogResult.OK;
                if (Accepting != null)
                    Accepting(this, EventArgs.Empty);
                Controller.Accept();
            }, delegate
            {
                Controller.CancelValidating();
                Controller.Cancel();
            }));
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
                myDialogResult = DialogResult.Cancel;
            base.OnVisibleChanged(e);
        }
    }
}
