// Stand-in for the Composite UI Application Block (CAB): members the program calls only.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Practices.CompositeUI.Utility
{
    public class DataEventArgs<T> : EventArgs
    {
        private readonly T data;

        public DataEventArgs(T data)
        {
            this.data = data;
        }

        public T Data
        {
            get { return data; }
        }
    }
}

namespace Microsoft.Practices.CompositeUI.SmartParts
{
    public interface IWorkspace
    {
        void Show(object smartPart);
    }
}

namespace Microsoft.Practices.CompositeUI.WinForms
{
    using Microsoft.Practices.CompositeUI.SmartParts;

    // Shows one smart part at a time, docked to fill; the previous one is removed, not disposed.
    public class DeckWorkspace : Control, IWorkspace
    {
        private Control current;

        public void Show(object smartPart)
        {
            Control control = (Control)smartPart;
            // CAB's DeckWorkspace keeps earlier smart parts stacked behind the current one and
            // shows the next when it closes; here only the current part stays in Controls.
            if (current != null && current != control)
                Controls.Remove(current);
            current = control;
            control.Dock = DockStyle.Fill;
            if (!Controls.Contains(control))
                Controls.Add(control);
            control.Show();
            control.BringToFront();
        }
    }
}

namespace Microsoft.Practices.CompositeUI.UIElements
{
    public class UIExtensionSite
    {
        private readonly ToolStripItemCollection items;

        internal UIExtensionSite(ToolStripItemCollection items)
        {
            this.items = items;
        }

        public T Add<T>(T item) where T : ToolStripItem
        {
            items.Add(item);
            return item;
        }
    }

    public class UIExtensionSiteCollection
    {
        private readonly Dictionary<string, UIExtensionSite> sites = new Dictionary<string, UIExtensionSite>();

        public void RegisterSite(string name, ToolStripItemCollection items)
        {
            sites[name] = new UIExtensionSite(items);
        }

        public UIExtensionSite this[string name]
        {
            get { return sites[name]; }
        }
    }
}
