/*
 * Turns each key-down sent to a form or any of its descendant controls into a global KeyPressed
 * event carrying the key code, and swallows both key-down and key-up. The handles are collected
 * once in the constructor, so controls created later pass through unfiltered.
 */
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Pelrinex
{
    class FormMessageFilter : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private WorkItem _workItem;
        
        /// <summary>
        /// Walks the control tree depth-first, adding each control's handle; reading Handle creates
        /// the window if it does not exist yet.
        /// </summary>
        private void EnumerateHandles(Control ctrl)
        {
            _hwnd.Add(ctrl.Handle);
            foreach (Control c in ctrl.Controls)
            {
                EnumerateHandles(c);
            }
        }

        private List<IntPtr> _hwnd = new List<IntPtr>();

        public FormMessageFilter(Form form, WorkItem workItem)
        {
            EnumerateHandles(form);
            _workItem = workItem;
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN && _hwnd.Contains(m.HWnd))
            {
                // WParam of WM_KEYDOWN holds the virtual-key code, which subscribers receive as
                // the event data.
                _workItem.EventTopics["event://KeyPressed"]
                    .Fire(this, new DataEventArgs<IntPtr>(m.WParam), _workItem, PublicationScope.Global);
                // Returning true stops the message from reaching the control; its key-up is
                // swallowed as well, without firing, so a focused button never clicks on it.
                return true;
            }
            if (m.Msg == WM_KEYUP && _hwnd.Contains(m.HWnd))
                return true;
            return false;
        }
    }
}
