/*
 * Tests DbStorageManager against a database at 127.0.0.1. Each test builds its managers on a
 * catalog of its own and reads results back through a fresh manager, so only what reached the
 * database counts. The tests cover add, find and update, writes of one card from two managers, the
 * card log with its period filter and clearing, and recovery after a refused add.
 */
using System;
using System.Linq;
using Pelrinex.Data;
using Xunit;

namespace Pelrinex.Tests
{
    public class DbStorageTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so the random catalog name gives
        /// each test its own database.
        /// </summary>
        private readonly string database = "Data Source=127.0.0.1;Initial Catalog=T" + Guid.NewGuid().ToString("N") + ";Integrated Security=True";

        /// <summary>
        /// A storage manager of its own on the test's database, as each part of the program holds.
        /// </summary>
        private DbStorageManager Open()
        {
            return new DbStorageManager(database);
        }

        private static ClubCard Card(string id, string name)
        {
            ClubCard card = new ClubCard();
            card.Id = id;
            card.FirstName = name;
            card.Active = true;
            card.LastAccess = DateTime.Now;
            return card;
        }

        [Fact]
        public void AddFindAndUpdateAFoundCard()
        {
            DbStorageManager sm = Open();
            sm.Add(Card("1", "Ann"));

            ClubCard found = sm.Find<ClubCard>("1");
            Assert.Equal("Ann", found.FirstName);
            // A missing id gives null, not an exception.
            Assert.Null(sm.Find<ClubCard>("2"));

            found.LastName = "Lee";
            sm.Update(found);
            // Update writes through: a fresh manager sees the change without any AcceptChanges
            // call.
            Assert.Equal("Lee", Open().Find<ClubCard>("1").LastName);
        }

        [Fact]
        public void AStaleCopyWritesBackOnlyWhatItChanged()
        {
            DbStorageManager a = Open(), b = Open();
            a.Add(Card("1", "Ann"));
            // b loads the card while its first name is still Ann.
            b.Find<ClubCard>("1");

            ClubCard edited = a.Find<ClubCard>("1");
            edited.FirstName = "Bob";
            a.Update(edited);
            ClubCard scanned = b.Find<ClubCard>("1");
            scanned.LastAccess = new DateTime(2026, 5, 6);
            // b changes only LastAccess; the stored first name staying Bob shows that b did not
            // write back its other fields.
            b.Update(scanned);

            ClubCard stored = Open().Find<ClubCard>("1");
            Assert.Equal("Bob", stored.FirstName);
            Assert.Equal(new DateTime(2026, 5, 6), stored.LastAccess);
        }

        [Fact]
        public void LogEntriesCarryTheirCardAndFollowThePeriod()
        {
            DbStorageManager sm = Open();
            ClubCard card = Card("1", "Ann");
            sm.Add(card);
            sm.AddToLog(card);

            ClubCardLogEntity entry = Assert.Single(Open().ClubCardLogTable());
            Assert.Equal("1", entry.CardId);
            Assert.Equal("Ann", entry.FirstName);
            Assert.True(entry.Active);
            // The period from today to tomorrow holds the entry just written; the period from two
            // days ago to yesterday does not.
            Assert.Single(sm.ClubCardLogTable(DateTime.Today, DateTime.Today.AddDays(1)));
            Assert.Empty(sm.ClubCardLogTable(DateTime.Today.AddDays(-2), DateTime.Today.AddDays(-1)));

            sm.ClubCardLog_Clear();
            Assert.Empty(Open().ClubCardLogTable());
            sm.ClearClubCardTable();
            Assert.Null(Open().Find<ClubCard>("1"));
        }

        [Fact]
        public void RejectDropsAnAddTheKeyRefused()
        {
            DbStorageManager sm = Open();
            ClubCard card = Card("1", "Ann");
            sm.Add(card);
            // A second Add with a stored id throws, and while that refused add is pending, Update
            // throws as well.
            Assert.Throws<InvalidOperationException>(() => sm.Add(Card("1", "Bob")));
            Assert.Throws<InvalidOperationException>(() => sm.Update(card));

            // RejectChanges drops the refused add; writes then work again, and the first card
            // keeps its name.
            sm.RejectChanges();
            sm.AddToLog(card);

            Assert.Equal("Ann", Open().Find<ClubCard>("1").FirstName);
            Assert.Single(Open().ClubCardLogTable());
        }
    }
}
