using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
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
            root.Shell.Show();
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
        /// Answers each dialog that opens next, in order, with the given action; a dialog opened
        /// by an answer is answered by the next one.
        /// </summary>
        internal static void Answer(params Action<Form>[] answers)
        {
            if (answers.Length == 0)
                return;
            List<Form> open = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && !open.Contains(f));
                if (form == null)
                    return;
                timer.Dispose();
                Answer(answers.Skip(1).ToArray());
                answers[0](form);
            };
            timer.Start();
        }

        /// <summary>
        /// The text of a message box (Mono keeps it in a field, not in a label).
        /// </summary>
        internal static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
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
