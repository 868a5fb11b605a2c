/*
 * Two plain dialogs, each made of a single docked label. Help shows fixed text on how the desk is
 * used. AboutForm shows the product name and the running assembly's version centred on the screen,
 * and Program can show it before the root work item runs.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Pelrinex
{
    /// <summary>
    /// How the desk is used.
    /// </summary>
    public class Help : Form
    {
        public Help()
        {
            Text = "Help";
            Width = 520;
            Height = 320;
            Label text = new Label();
            text.Dock = DockStyle.Fill;
            // Padding keeps the wrapped text away from the window edges.
            text.Padding = new Padding(10);
            text.Text =
                "Scan a member card or a driver licence with the reader chosen in File > Reader: the card " +
                "shows in the list as valid, or with the reason it is refused (not found, expired, inactive).\n\n" +
                "Add stores the selected unknown card and opens it in the editor.\n" +
                "Tools > Cards manages the card holders: New, Edit, and Delete on a row; OK saves.\n" +
                "Tools > Log lists the visits, all or between two days; Edit, Clear and Export.\n" +
                "Tools > Alerts lists the cards scanned more than once today.\n" +
                "File > Write to log switches the visit log on and off.";
            Controls.Add(text);
        }
    }

    /// <summary>
    /// Product and version; also the splash screen while the main window is built.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm()
        {
            Text = "About";
            Width = 360;
            Height = 160;
            StartPosition = FormStartPosition.CenterScreen;
            Label text = new Label();
            text.Dock = DockStyle.Fill;
            text.TextAlign = ContentAlignment.MiddleCenter;
            // The version comes from the executing assembly's name, so it follows the assembly
            // version attribute.
            text.Text = "Pelrinex\nVersion " + Assembly.GetExecutingAssembly().GetName().Version;
            Controls.Add(text);
        }
    }
}
