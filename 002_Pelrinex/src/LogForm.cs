using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.WinForms;

namespace Pelrinex
{
    /// <summary>
    /// Window of the visit log; closing it only hides it, so it can be shown again.
    /// </summary>
    public class LogForm : Form
    {
        private DeckWorkspace deckWorkspace1 = new DeckWorkspace();

        public LogForm()
        {
            Text = "Log";
            Width = 900;
            Height = 500;
            deckWorkspace1.Name = "deckWorkspace1";
            deckWorkspace1.Dock = DockStyle.Fill;
            Controls.Add(deckWorkspace1);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
