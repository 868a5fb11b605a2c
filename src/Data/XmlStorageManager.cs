/*
 * Keeps cards and their entry log in a typed DataSet saved as an XML file, with one shared
 * instance for the process. Edits stay in memory as pending row changes until AcceptChanges writes
 * the file, or until the finalizer does. When a card row is being deleted, a handler records that
 * card's log rows, and AcceptChanges removes them. Lookups and updates match a row by Id. They
 * copy values between columns and card properties whose names match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Pelrinex.Data
{
    public class XmlStorageManager: IStorageManager, IDisposable
    {
        public class TableNotFoundException : ApplicationException
        {
            public TableNotFoundException()
            { }
        }

        public class DublicateCardException : ApplicationException
        {
            public DublicateCardException()
            { }
        }

        public class DemoRestrictionException : ApplicationException
        {
            public DemoRestrictionException()
            { }
        }

        /// <summary>
        /// Add refuses a new card once the Cards table holds this many rows.
        /// </summary>
        private const int demo_limit = 50;

        string xmlfile;
        ClubCardStorageDataSet storage =
                new ClubCardStorageDataSet();
        static XmlStorageManager instance;
        /// <summary>
        /// Each entry is the set of log rows owned by one card whose deletion is pending;
        /// AcceptChanges removes them and empties the list.
        /// </summary>
        List<ClubCardStorageDataSet.CardsLogRow[]> _deletedRows = new List<ClubCardStorageDataSet.CardsLogRow[]>();
        
        // Singlton.
        private XmlStorageManager(string path, string filename)
        {
            // A missing directory is created and a missing file is written empty, so later saves
            // have a target. Loaded rows are then accepted, so they count as unchanged. The delete
            // handler is attached only after loading, so reading the file never fires it.
            xmlfile = Path.Combine( path, filename );
            try
            {
                storage.ReadXml(xmlfile);
            }
            catch ( DirectoryNotFoundException x )
            {
                Directory.CreateDirectory(path);
                Save();
            }
            catch ( FileNotFoundException x )
            {
                Save();
            }
            finally
            {
                storage.AcceptChanges();
                storage.Cards.RowDeleting += new DataRowChangeEventHandler(Cards_RowDeleting);
            }
        }

        /// <summary>
        /// Runs before the row is removed, while its child log rows can still be reached through
        /// the relation.
        /// </summary>
        void Cards_RowDeleting(object sender, System.Data.DataRowChangeEventArgs e)
        {
            ClubCardStorageDataSet.CardsRow row = (ClubCardStorageDataSet.CardsRow)e.Row;
            ClubCardStorageDataSet.CardsLogRow[] log_rows = row.GetCardsLogRows();
            _deletedRows.Add(log_rows);
        }

        /// <summary>
        /// Pending changes are accepted and written when the instance is collected, so unsaved
        /// edits still reach the file.
        /// </summary>
        ~XmlStorageManager()
        {
            if (!string.IsNullOrEmpty(xmlfile))
            {
                storage.AcceptChanges();
                Save();
            }
        }

        /// <summary>
        /// The first call creates the instance; later calls return it and ignore their path and
        /// file name.
        /// </summary>
        public static XmlStorageManager Open(string path, string filename)
        {
            XmlStorageManager obj = (instance == null) ? new XmlStorageManager(path, filename) : instance;
            instance = obj;
            return obj;
        }

        void Save()
        {
            // The schema is written with the data so ReadXml can restore the typed columns.
            storage.WriteXml(xmlfile, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted Select literal; for example,
        /// O'Neil becomes O''Neil, and null becomes an empty string.
        /// </summary>
        static string FilterValue(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        public void AcceptChanges()
        {
            try
            {
                // The list is cleared even if a removal throws, so stale rows are not removed
                // twice.
                foreach (ClubCardStorageDataSet.CardsLogRow[] rows in _deletedRows)
                    foreach (ClubCardStorageDataSet.CardsLogRow row in rows)
                        storage.CardsLog.RemoveCardsLogRow(row);
            }
            finally
            {
                _deletedRows.Clear();
            }
            // HasChanges is asked before AcceptChanges clears it, so pending changes are written.
            bool changed = storage.HasChanges();
            storage.AcceptChanges();
            if (changed)
                Save();
        }

        public void RejectChanges()
        {
            // A deletion that is rejected no longer takes its card's log rows.
            _deletedRows.Clear();
            if (storage.HasChanges())
                storage.RejectChanges();
        }

        public TCard Find<TCard>(string id) where TCard: Card, new()
        {
            return (TCard) Find(id, typeof(TCard));
        }

        /// <summary>
        /// The type is created with its parameterless constructor. Each column is copied into the
        /// property of the same name; DBNull values are skipped and keep the property's default.
        /// Only the first matching row is used.
        /// </summary>
        public Card Find(string id, Type type)
        {
            ClubCardStorageDataSet.CardsDataTable table = storage.Cards;
            if (table == null)
                throw new TableNotFoundException();

            DataRow[] rows = table.Select("Id = '" + FilterValue(id) + "'");
            if (rows.Length == 0)
                return null;

            Card result = (Card)Activator.CreateInstance(type);
            PropertyInfo prop;

            foreach (DataColumn col in table.Columns)
            {
                prop = result.GetType().GetProperty(col.ColumnName);
                if (prop != null && rows[0][col.ColumnName] != DBNull.Value)
                    prop.SetValue(result, rows[0][col.ColumnName], null);
            }

            return result;
        }

        public void Update(Card card)
        {
            // Expects a row with the card's Id; with none, rows[0] throws. Null properties are
            // stored as DBNull, and the change stays pending until AcceptChanges.
            ClubCardStorageDataSet.CardsDataTable table = storage.Cards;
            if (table == null)
                throw new TableNotFoundException();

            DataRow[] rows = table.Select("Id = '" + FilterValue(card.Id) + "'");
            PropertyInfo prop;
            object value;
            foreach (DataColumn col in table.Columns)
            {
                prop = card.GetType().GetProperty(col.ColumnName);
                if (prop != null)
                {
                    value = prop.GetValue(card, null);
                    rows[0][col.ColumnName] = value == null ? DBNull.Value : value;
                }
            }
        }

        /// <summary>
        /// Does nothing; ClubCardTable hands out the live table, so grid edits already change the
        /// stored rows.
        /// </summary>
        public void Update(DataTable table)
        { }

        public void Add(Card card)
        {
            try
            {
                ClubCardStorageDataSet.CardsDataTable table = storage.Cards;
                if (table == null)
                    throw new TableNotFoundException();

                if (table.Rows.Count >= demo_limit)
                    throw new DemoRestrictionException();

                // Duplicate ids are ignored without notice, the demo limit is reported to the user,
                // and any other failure reaches the caller.
                DataRow[] rows = table.Select("Id = '" + FilterValue(card.Id) + "'");
                if (rows.Length != 0)
                    throw new DublicateCardException();

                // Only columns with a property of the same name are filled; other columns keep the
                // new row's defaults.
                ClubCardStorageDataSet.CardsRow row = (ClubCardStorageDataSet.CardsRow)table.NewRow();
                PropertyInfo prop;
                object value;
                foreach (DataColumn col in table.Columns)
                {
                    prop = card.GetType().GetProperty(col.ColumnName);
                    if (prop != null)
                    {
                        value = prop.GetValue(card, null);
                        row[col.ColumnName] = value == null ? DBNull.Value : value;
                    }
                }

                table.Rows.Add(row);
            }
            catch (DublicateCardException e)
            { }
            catch ( DemoRestrictionException e )
            {
                MessageBox.Show(Properties.Resources.DemoLimit, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception e)
            { throw; }
        }

        /// <summary>
        /// The live table is returned, so callers' edits become pending changes in this storage.
        /// </summary>
        public DataTable ClubCardTable()
        {
            return storage.Cards;
        }

        public void AddToLog(Card card)
        {
            ClubCardStorageDataSet.CardsLogDataTable logTable = storage.CardsLog;
            ClubCardStorageDataSet.CardsLogRow row = (ClubCardStorageDataSet.CardsLogRow)logTable.NewRow();
            row.CardId = card.Id;
            row.Time = DateTime.Now;
            logTable.Rows.Add(row);
            // Accepting the log table here commits the entry at once, so RejectChanges cannot undo
            // it. Because it then no longer counts as a change, AcceptChanges does not save it by
            // itself; it reaches the file with the next save.
            logTable.AcceptChanges();
        }

        public IEnumerable<ClubCardLogEntity> ClubCardLogTable(params DateTime[] period)
        {
            string date_filter = string.Empty;

            ClubCardStorageDataSet.CardsLogDataTable logTable = storage.CardsLog;
            string dateColumnName = logTable.TimeColumn.ColumnName;
            if (period.Length == 2)
            {
                // Only month, day and year are written into the filter. The start bound therefore
                // covers the whole start day whatever its time, and the end bound is extended to
                // 23:59:59 of the end day. Any length other than two leaves the filter empty, so
                // all rows are returned.
                date_filter = dateColumnName + " >= #" +
                    period[0].Month.ToString() + "/" +
                    period[0].Day.ToString() + "/" +
                    period[0].Year.ToString() + "# AND " +
                    dateColumnName + " <= #" +
                    period[1].Month.ToString() + "/" +
                    period[1].Day.ToString() + "/" +
                    period[1].Year.ToString() + " 23:59:59#";
            }

            // Rows are returned newest first.
            ClubCardStorageDataSet.CardsLogRow[] logRows =
                (ClubCardStorageDataSet.CardsLogRow[])logTable.Select(
                    date_filter, logTable.TimeColumn.ColumnName + " DESC");

            foreach (ClubCardStorageDataSet.CardsLogRow logRow in logRows)
            {
                yield return new ClubCardLogRow(logRow);
            }
        }

        /// <summary>
        /// Rows are only marked deleted and leave the file at the next AcceptChanges.
        /// </summary>
        public void ClubCardLog_Clear()
        {
            foreach (ClubCardStorageDataSet.CardsLogRow row in storage.CardsLog.Rows)
                row.Delete();
        }

        public void ClearClubCardTable()
        {
            // A copy is walked, since deleting a row not yet accepted removes it from Rows.
            foreach (ClubCardStorageDataSet.CardsRow row in storage.Cards.Select())
                row.Delete();
        }

        public void Update(string id, string property, object value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Removes the delete handler; nothing is saved here.
        /// </summary>
        void IDisposable.Dispose()
        {
            storage.Cards.RowDeleting -= new DataRowChangeEventHandler(Cards_RowDeleting);
        }
    }
}
