/*
 * Drives the card screens end to end through Desk. Each test starts the program on emptied
 * storage, registers answers for the modal dialogs it is about to open, and then clicks a button
 * or runs a command that blocks until those dialogs close. Answers run in the order the dialogs
 * appear. A dialog opened from inside an answer, such as the editor opened by the manager's New,
 * is therefore handled by the following answer while the earlier one waits in its click. Results
 * are checked in storage, in the storage file's text and in the card log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Pelrinex.Properties;
using Xunit;

namespace Pelrinex.Tests
{
    public class CardHolderTests
    {
        /// <summary>
        /// Picks a text box by its place in a depth-first walk of the form's controls; the tests
        /// use 0 for the card id, 1 for the first name and 2 for the last name.
        /// </summary>
        private static TextBox Field(Form editor, int index)
        {
            return Desk.All(editor).OfType<TextBox>().ElementAt(index);
        }

        /// <summary>
        /// Throws unless the form holds exactly one grid.
        /// </summary>
        private static DataGridView Grid(Form manager)
        {
            return Desk.All(manager).OfType<DataGridView>().Single();
        }

        /// <summary>
        /// Makes the row whose Id cell holds the given id current; with no such row the current
        /// cell stays as it was, and with several matches the last one wins.
        /// </summary>
        private static void Select(DataGridView grid, string id)
        {
            foreach (DataGridViewRow row in grid.Rows)
                if ((string)row.Cells["Id"].Value == id)
                    grid.CurrentCell = row.Cells["Id"];
        }

        [Fact]
        public void AddFromHistory()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Scan(root, "801");
            string question = null;
            // The answer is registered before the click because the click blocks inside the
            // message box until it closes; answering No leaves the unknown card unstored.
            Desk.Answer(f => { question = Desk.MessageText(f); Desk.Click(f, "No"); });
            Desk.Click(root.Shell.History, "Add");
            Assert.Equal(Resources.AddCardMessage, question);
            Assert.Null(Desk.Storage.Find<ClubCard>("801"));

            Desk.Scan(root, "800");
            // Yes opens the editor, which the second answer fills, so the card is stored and its
            // scan is logged once.
            Desk.Answer(f => Desk.Click(f, "Yes"), f => { Field(f, 1).Text = "Ann"; Desk.Click(f, "OK"); });
            Desk.Click(root.Shell.History, "Add");
            ClubCard stored = Desk.Storage.Find<ClubCard>("800");
            Assert.True(stored.Valid);
            Assert.Equal("Ann", stored.FirstName);
            Assert.Equal(1, Desk.LogCount);
            Assert.Contains("<FirstName>Ann</FirstName>", File.ReadAllText(Desk.StorageFile));
            // Cancel in the manager keeps a card that the history's Add has already stored.
            Desk.Answer(f => Desk.Click(f, "Cancel"));
            root.Commands["RunCardsManager"].Execute();
            Assert.Equal("Ann", Desk.Storage.Find<ClubCard>("800").FirstName);

            bool edited = false;
            // For a card already stored, Add opens the editor with its data at once, so the only
            // answer goes to the editor and no question comes first.
            Desk.Answer(f => { edited = Field(f, 1).Text == "Ann"; Desk.Click(f, "Cancel"); });
            Desk.Click(root.Shell.History, "Add");
            Assert.True(edited);
        }

        [Fact]
        public void CreateInTheManagerAndAcceptWritesTheFile()
        {
            PelrinexWorkItem root = Desk.Start();
            // The first answer's click on New blocks in the editor, which the second answer fills;
            // the manager's OK runs only after that.
            Desk.Answer(
                f => { Desk.Click(f, "New"); Desk.Click(f, "OK"); },
                f => { Field(f, 0).Text = "900"; Field(f, 2).Text = "Poe"; Desk.Click(f, "OK"); });
            root.Commands["RunCardsManager"].Execute();

            Assert.Equal("Poe", Desk.Storage.Find<ClubCard>("900").LastName);
            Assert.Contains("<LastName>Poe</LastName>", File.ReadAllText(Desk.StorageFile));
        }

        [Fact]
        public void CancelInTheManagerDropsTheNewCard()
        {
            PelrinexWorkItem root = Desk.Start();
            // The editor's OK does not keep the card once the manager is cancelled.
            Desk.Answer(
                f => { Desk.Click(f, "New"); Desk.Click(f, "Cancel"); },
                f => { Field(f, 0).Text = "901"; Desk.Click(f, "OK"); });
            root.Commands["RunCardsManager"].Execute();

            Assert.Null(Desk.Storage.Find<ClubCard>("901"));
        }

        [Fact]
        public void EditInTheManagerStoresTheChange()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Store("902");
            Desk.Answer(
                f => { Select(Grid(f), "902"); Desk.Click(f, "Edit"); Desk.Click(f, "OK"); },
                f => { Field(f, 2).Text = "Moe"; Desk.Click(f, "OK"); });
            root.Commands["RunCardsManager"].Execute();

            // The changed last name reaches both storage and the file after the editor and the
            // manager are both closed with OK.
            Assert.Equal("Moe", Desk.Storage.Find<ClubCard>("902").LastName);
            Assert.Contains("<LastName>Moe</LastName>", File.ReadAllText(Desk.StorageFile));
        }

        [Fact]
        public void DeleteInTheManagerTakesTheLogEntries()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Store("903");
            Desk.Store("904");
            Desk.Scan(root, "903");
            Desk.Scan(root, "904");
            // Each scan of a stored card writes one log entry.
            Assert.Equal(2, Desk.LogCount);
            LogForm log = LogTests.OpenLog(root);
            // Reused in two manager sessions below, so both delete the same row.
            Action<Form> delete = f =>
            {
                DataGridView grid = Grid(f);
                Select(grid, "903");
                // The user presses Delete on the selected row.
                typeof(DataGridView).GetMethod("ProcessDeleteKey", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(grid, new object[] { Keys.Delete });
            };
            // A delete cancelled in the manager, followed by a session accepted without changes,
            // must leave both log entries.
            Desk.Answer(f => { delete(f); Desk.Click(f, "Cancel"); });
            root.Commands["RunCardsManager"].Execute();
            Desk.Answer(f => Desk.Click(f, "OK"));
            root.Commands["RunCardsManager"].Execute();
            Assert.Equal(2, Desk.LogCount);

            // Accepted this time, the delete removes the card and only its own log entry from
            // storage, from the file and from the log form that stayed open.
            Desk.Answer(f => { delete(f); Desk.Click(f, "OK"); });
            root.Commands["RunCardsManager"].Execute();

            Assert.Null(Desk.Storage.Find<ClubCard>("903"));
            Assert.Equal("904", Assert.Single(Desk.Storage.ClubCardLogTable()).CardId);
            Assert.DoesNotContain("<CardId>903</CardId>", File.ReadAllText(Desk.StorageFile));
            Assert.Single(Grid(log).Rows);
            log.Close();

            // ClearClubCardTable also removes a card that was added without AcceptChanges.
            Desk.Storage.Add(new ClubCard { Id = "907" });
            Desk.Storage.ClearClubCardTable();
            Assert.Null(Desk.Storage.Find<ClubCard>("907"));
            Assert.Null(Desk.Storage.Find<ClubCard>("904"));
        }

        [Fact]
        public void StoredIdIsRefusedForANewCardAndCancelStillCloses()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Store("905");
            bool refused = false;
            Desk.Answer(
                f => { Desk.Click(f, "New"); Desk.Click(f, "OK"); },
                f =>
                {
                    Field(f, 0).Focus();
                    Field(f, 0).Text = "905";
                    // The id field gets focus and then an id already stored; ValidateChildren
                    // returning false shows that the editor refused it.
                    refused = !f.ValidateChildren();
                    // Cancel closes the editor even with the id field invalid; the manager's OK
                    // then runs, and the one stored card stays alone.
                    Desk.Click(f, "Cancel");
                });
            root.Commands["RunCardsManager"].Execute();

            Assert.True(refused);
            Assert.Single(Desk.Storage.ClubCardTable().Rows);
        }

        [Fact]
        public void DemoLimitRefusesTheFiftyFirstCard()
        {
            PelrinexWorkItem root = Desk.Start();
            // Fifty cards, L0 to L49, reach the limit without AcceptChanges; adding L50 through
            // the editor brings up the message box handled by the third answer, and the table
            // stays at 50 rows.
            for (int i = 0; i < 50; i++)
                Desk.Storage.Add(new ClubCard { Id = "L" + i });
            string message = null;
            Desk.Answer(
                f => { Desk.Click(f, "New"); Desk.Click(f, "OK"); },
                f => { Field(f, 0).Text = "L50"; Desk.Click(f, "OK"); },
                f => { message = Desk.MessageText(f); Desk.Click(f, "OK"); });
            root.Commands["RunCardsManager"].Execute();

            Assert.Equal(Resources.DemoLimit, message);
            Assert.Equal(50, Desk.Storage.ClubCardTable().Rows.Count);

            message = null;
            // The same limit stops a card added from the history after Yes, and no log entry is
            // written for it.
            Desk.Scan(root, "7777");
            Desk.Answer(f => Desk.Click(f, "Yes"), f => { message = Desk.MessageText(f); Desk.Click(f, "OK"); });
            Desk.Click(root.Shell.History, "Add");
            Assert.Equal(Resources.DemoLimit, message);
            Assert.Equal(0, Desk.LogCount);
        }

        [Fact]
        public void PhotoFromTheCameraIsStored()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Store("906");
            Desk.Answer(
                f => { Select(Grid(f), "906"); Desk.Click(f, "Edit"); Desk.Click(f, "OK"); },
                f =>
                {
                    // The camera dialog runs in its own AppDomain; the user presses Enter there.
                    new Thread(() => { Thread.Sleep(1500); Process.Start("xdotool", "key Return").WaitForExit(); }).Start();
                    // The click blocks until the camera dialog closes, which is why the key press
                    // comes from another thread after a 1.5 second wait for the dialog to appear;
                    // afterwards the editor's picture box holds the frame.
                    Desk.Click(f, "Photo");
                    Assert.NotNull(Desk.All(f).OfType<PictureBox>().Single().Image);
                    Desk.Click(f, "OK");
                });
            root.Commands["RunCardsManager"].Execute();

            // The photo reaches storage once the editor and the manager are both closed with OK.
            Assert.NotNull(Desk.Storage.Find<ClubCard>("906").Image);
        }
    }
}
