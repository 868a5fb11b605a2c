using System.Windows.Forms;

namespace Pelrinex
{
    /// <summary>
    /// Window of the visit log; closing it only hides it, so it can be shown again.
    /// </summary>
    public class LogForm : Form
    {

        public LogForm()
        {
            Text = "Log";
            Width = 900;
            Height = 500;
            EditorForms.Workspace(this);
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
