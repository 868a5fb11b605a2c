using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using Pelrinex.Data;
using Pelrinex.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelrinex.Tests
{
    /// <summary>
    /// The program as its start joins it, with its storage in a temporary folder, and the user's
    /// answers to the dialogs it opens.
    /// </summary>
    static class Desk
    {
        static Desk()
        {
            Settings cfg = Settings.Open();
            cfg.AppPath = Path.Combine(Path.GetTempPath(), "pelrinex-" + Guid.NewGuid().ToString("N"));
        }

        internal static string StorageFile
        {
            get { return Path.Combine(Settings.Open().AppPath, Settings.Open().StorageFile); }
        }

        /// <summary>
        /// Empties the storage and starts the program's work items, services and shell.
        /// </summary>
        internal static PelrinexWorkItem Start()
        {
            IStorageManager sm = Storage;
            sm.ClearClubCardTable();
            sm.ClubCardLog_Clear();
            sm.AcceptChanges();
            PelrinexWorkItem root = new PelrinexWorkItem();
            root.Run();
            return root;
        }

        internal static IStorageManager Storage
        {
            get { return StorageManager.SelectStorage(); }
        }

        internal static ClubCard Store(string id, bool active = true, DateTime? expires = null)
        {
            ClubCard card = new ClubCard();
            card.Id = id;
            card.Active = active;
            card.ExpirationDate = expires;
            card.LastName = "Roe";
            card.LastAccess = new DateTime(2026, 1, 2, 3, 4, 5);
            Storage.Add(card);
            Storage.AcceptChanges();
            return card;
        }

        /// <summary>
        /// A reading as the reader hands it on, and the card that the history shows for it.
        /// </summary>
        internal static ClubCard Scan(PelrinexWorkItem root, string data)
        {
            root.EventTopics["event://DataLoaded"].Fire(root, new DataEventArgs<string>(data), root, PublicationScope.WorkItem);
            ListView list = root.Shell.History.List;
            return list.Items.Count == 0 ? null : (ClubCard)list.Items[0].Tag;
        }

        internal static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        internal static int LogCount
        {
            get { return new List<ClubCardLogEntity>(Storage.ClubCardLogTable()).Count; }
        }

        /// <summary>
        /// Answers each dialog that opens next, in order, with the given action.
        /// </summary>
        internal static void Answer(params Action<Form>[] answers)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            HashSet<Form> seen = new HashSet<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal && form.Visible && seen.Add(form))
                    {
                        queue.Dequeue()(form);
                        if (queue.Count == 0)
                            timer.Dispose();
                        return;
                    }
                }
            };
            timer.Start();
        }

        internal static void Click(Control form, string text)
        {
            foreach (Control c in All(form))
                if (c is Button && c.Text.Replace("&", "") == text)
                {
                    ((Button)c).PerformClick();
                    return;
                }
            throw new ArgumentException(text);
        }

        internal static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c))
                    yield return child;
            }
        }
    }
}
