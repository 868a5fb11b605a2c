/*
 * Provides card storage on SQL Server through a DLinq data context that wraps each ClubCard in an
 * entity row, plus a log table of card entries. The constructor opens the context and creates the
 * database when it is absent. Add, AddToLog and the two clear methods submit their changes at
 * once, so AcceptChanges is a no-op. Update(string, string, object) changes a tracked card without
 * submitting. That change is written by a later submit, such as the one in Update(Card). The grid
 * view is filled and saved through a typed table adapter that shares the context's connection.
 */
using System;
using System.Collections.Generic;
using System.Query;
using System.Data;
using System.Security.Principal;

using Pelrinex;
using System.Windows.Forms;
using System.Data.DLinq;
using System.Data.SqlClient;

namespace Pelrinex.Data
{
    public class DbStorageManager : IStorageManager
    {
        /// <summary>
        /// Thrown by the constructor when the database is missing and the current Windows user is
        /// not in the Administrators role, so creation is not attempted.
        /// </summary>
        public class InsufficientPrivelegesException : ApplicationException
        {
            public InsufficientPrivelegesException()
            { }
        }

        private readonly string _connectionString;
        
        ClubCardStorage db;

        /// <summary>
        /// The database is created only when it does not exist and only for an administrator. A
        /// SqlException numbered 1801 is swallowed, and any other SqlException is rethrown.
        /// </summary>
        public DbStorageManager(string connectionString)
        {
            try
            {
                _connectionString = connectionString;
                db = new ClubCardStorage(connectionString);
                if ( !db.DatabaseExists() )
                {
                    WindowsIdentity id = WindowsIdentity.GetCurrent();
                    WindowsPrincipal principal = new WindowsPrincipal(id);
                    if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                        throw new DbStorageManager.InsufficientPrivelegesException();
                    
                    db.CreateDatabase();
                }
            }
            catch ( SqlException e )
            {
                if ( e.Number != 1801 )
                    throw e;
            }
        }

        /// <summary>
        /// Does nothing; the context's mapping defines the tables.
        /// </summary>
        public void CreateTable(Type type, bool drop)
        { }

        /// <summary>
        /// Does nothing; every mutating method here submits its own changes.
        /// </summary>
        public void AcceptChanges()
        { }

        public void Add(Card card)
        {
            try
            {
                // Only ClubCard instances can be added; any other Card type fails the cast, and
                // that failure reaches the caller like the storage errors below.
                db.ClubCards.Add(new ClubCardEntity((ClubCard) card));
                db.SubmitChanges();
            }
            catch ( SqlException x )
            { throw; }
            catch ( InvalidOperationException x )
            { throw; }
            catch (Exception x)
            { throw; }
        }

        public void AddToLog(Card card)
        {
            try
            {
                db.ClubCardLog.Add(new ClubCardLogEntity(card));
                db.SubmitChanges();
            }
            catch ( SqlException x )
            { throw; }
        }

        /// <summary>
        /// Exactly two dates filter the log, inclusive at both ends and compared as full
        /// timestamps, so an entry later in the day than the second bound is left out. No dates,
        /// one date or three dates return the whole log. The query runs only when the result is
        /// enumerated.
        /// </summary>
        public IEnumerable<ClubCardLogEntity> ClubCardLogTable(params DateTime[] period)
        {
            if (period == null || period.Length != 2)
            {
                foreach (ClubCardLogEntity item in db.ClubCardLog)
                    yield return item;
            }
            else
            {
                IQueryable<ClubCardLogEntity> items = from log in db.ClubCardLog where log.Time >= period[0] && log.Time <= period[1] select log;
                foreach (ClubCardLogEntity item in items)
                    yield return item;
            }
        }

        public void ClubCardLog_Clear()
        {
            try
            {
                // Removal is queued against the whole table and takes effect only when
                // SubmitChanges runs; if it throws, the log is left unchanged and the error reaches
                // the caller.
                db.ClubCardLog.RemoveAll(db.ClubCardLog);
                db.SubmitChanges();
            }
            catch ( Exception ex )
            { throw; }
        }

        /// <summary>
        /// Queues removal of every card and submits it in one call.
        /// </summary>
        public void ClearClubCardTable()
        {
            try
            {
                db.ClubCards.RemoveAll(db.ClubCards);
                db.SubmitChanges();
            }
            catch (Exception ex)
            { throw; }
        }

        /// <summary>
        /// A null result from Find stays null after the cast.
        /// </summary>
        public TCard Find<TCard>(string id) where TCard: Card, new()
        {
            return (TCard) Find(id, typeof(TCard));
        }
        
        public Card Find(string id, Type type)
        {
            try
            {
                // Only ClubCard lookups are served; any other type, a missing id or more than one
                // match all return null, and other errors reach the caller.
                if (type == typeof(ClubCard))
                {
                    ClubCardEntity card = db.ClubCards.Single(c => c.Id == id);
                    // Hands back the ClubCard held inside the entity, not the entity.
                    return card.Card;
                }
            }
            catch ( InvalidOperationException x )
            { }
            catch ( Exception x )
            { throw; }
            return null;
        }

        /// <summary>
        /// Drops changes the context is holding but has not yet submitted, such as those made by
        /// Update(string, string, object).
        /// </summary>
        public void RejectChanges()
        {
            db.RejectChanges();
        }

        /// <summary>
        /// Fills a typed Cards table through the context's own connection. Any exception, including
        /// a constraint failure while filling, returns null instead of a table.
        /// </summary>
        public DataTable ClubCardTable()
        {
            try
            {
                ClubCardStorageDataSetTableAdapters.CardsTableAdapter adapter =
                    new ClubCardStorageDataSetTableAdapters.CardsTableAdapter();
                adapter.Connection = (SqlConnection) db.Connection;
                adapter.GetData();

                return adapter.GetData();
            }
            catch ( ConstraintException x )
            {
                return null;
            }
            catch (Exception x)
            { return null; }
        }

        /// <summary>
        /// Only the card's type is checked. What is written is every change the context is
        /// tracking, with conflicts collected rather than stopping at the first. Any failure is
        /// rethrown.
        /// </summary>
        public void Update(Card card)
        {
            if (!(card is ClubCard))
                return;

            try
            {
                db.SubmitChanges(ConflictMode.ContinueOnConflict);
            }
            catch ( ArgumentOutOfRangeException x )
            { throw; }
            catch ( InvalidOperationException x )
            { throw; }
            catch ( Exception x)
            { throw; }
        }

        /// <summary>
        /// Single throws unless exactly one card has the id. The property name must match exactly;
        /// if it matches nothing, nothing changes.
        /// </summary>
        public void Update(string id, string property, object value)
        {
            ClubCardEntity card = db.ClubCards.Single(c => c.Id == id);
            System.Reflection.PropertyInfo[] props = card.Card.GetType().GetProperties();
            foreach(System.Reflection.PropertyInfo prop in props)
            {
                if ( prop.Name != property )
                    continue;
                object _value = prop.GetValue(card.Card, null);
                // An equal value returns early, so the context sees no change to submit.
                if (_value.Equals(value))
                    return;
                prop.SetValue(card.Card, value, null);
                break;
            }
        }

        /// <summary>
        /// Writes the rows' added, changed and deleted states back through the adapter on the
        /// context's connection. The table must be the typed Cards table, or the cast throws.
        /// </summary>
        public void Update(System.Data.DataTable table)
        {
            ClubCardStorageDataSetTableAdapters.CardsTableAdapter adapt =
                new ClubCardStorageDataSetTableAdapters.CardsTableAdapter();
            adapt.Connection = (SqlConnection) db.Connection;
            adapt.Update((ClubCardStorageDataSet.CardsDataTable) table);
         }
    }
}
