/*
 * Defines the typed DataSet that holds the cards and their visit log in memory, and an adapter
 * that loads and saves the Cards table from SQL Server. The two tables are joined by a relation
 * without constraints. CardsLog checks added rows itself in OnRowChanging, and CardsRow and
 * CardsLogRow move along the relation in either direction. The overrides of CreateInstance,
 * GetRowType and NewRowFromBuilder make copies, new rows and rows filled by the adapter come back
 * as the typed classes.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Pelrinex.Data
{
    /// <summary>
    /// Typed DataSet of the card storage: Cards holds one row per card, with columns named after
    /// the ClubCard properties; CardsLog one row per visit, joined to Cards by CardId.
    /// </summary>
    public class ClubCardStorageDataSet : DataSet
    {
        private readonly CardsDataTable _cards = new CardsDataTable();
        private readonly CardsLogDataTable _cardsLog = new CardsLogDataTable();

        public ClubCardStorageDataSet()
        {
            DataSetName = "ClubCardStorageDataSet";
            // Both tables must be in the set before the relation is added, since the relation
            // refers to their columns.
            Tables.Add(_cards);
            Tables.Add(_cardsLog);
            // No constraints, which Mono cannot read back from the file's schema: the storage removes a
            // deleted card's log rows itself, and CardsLog refuses a row of a card not stored.
            Relations.Add(new DataRelation("Cards_CardsLog", _cards.IdColumn, _cardsLog.CardIdColumn, false));
        }

        public CardsDataTable Cards { get { return _cards; } }
        public CardsLogDataTable CardsLog { get { return _cardsLog; } }

        public class CardsDataTable : DataTable
        {
            public CardsDataTable()
            {
                TableName = "Cards";
                // Id is the primary key, so two cards with the same Id cannot both be held, and
                // the relation joins the log to this column.
                DataColumn id = Columns.Add("Id", typeof(string));
                Columns.Add("Active", typeof(bool));
                Columns.Add("Valid", typeof(bool));
                Columns.Add("LastAccess", typeof(DateTime));
                Columns.Add("Created", typeof(DateTime));
                Columns.Add("ExpirationDate", typeof(DateTime));
                Columns.Add("Category", typeof(string));
                Columns.Add("LastName", typeof(string));
                Columns.Add("FirstName", typeof(string));
                Columns.Add("Birthdate", typeof(DateTime));
                Columns.Add("Gender", typeof(string));
                Columns.Add("SerializedImage", typeof(byte[]));
                Columns.Add("Address", typeof(string));
                Columns.Add("Comments", typeof(string));
                PrimaryKey = new[] { id };
            }

            public DataColumn IdColumn { get { return Columns["Id"]; } }

            /// <summary>
            /// These overrides make copies and new rows typed; without them the casts to CardsRow
            /// elsewhere would fail.
            /// </summary>
            protected override DataTable CreateInstance() { return new CardsDataTable(); }
            protected override Type GetRowType() { return typeof(CardsRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CardsRow(builder); }
        }

        public class CardsLogDataTable : DataTable
        {
            public CardsLogDataTable()
            {
                TableName = "CardsLog";
                DataColumn logId = Columns.Add("LogId", typeof(int));
                // New entries are numbered 1, 2, 3 and so on, with the default step of one.
                logId.AutoIncrement = true;
                logId.AutoIncrementSeed = 1;
                Columns.Add("CardId", typeof(string));
                Columns.Add("Time", typeof(DateTime));
                PrimaryKey = new[] { logId };
            }

            public DataColumn CardIdColumn { get { return Columns["CardId"]; } }
            public DataColumn TimeColumn { get { return Columns["Time"]; } }

            /// <summary>
            /// Rows.Remove takes the row out of the table instead of leaving it marked Deleted.
            /// </summary>
            public void RemoveCardsLogRow(CardsLogRow row) { Rows.Remove(row); }

            /// <summary>
            /// Refuses a new row whose card is not stored, as a foreign key would; rows read from the
            /// file come in with EnforceConstraints off.
            /// </summary>
            protected override void OnRowChanging(DataRowChangeEventArgs e)
            {
                // Only additions are checked, and only while EnforceConstraints is on. CardsRow is
                // the parent found through the relation, and it is null when no Cards row has this
                // CardId.
                if (e.Action == DataRowAction.Add && DataSet.EnforceConstraints && ((CardsLogRow)e.Row).CardsRow == null)
                    throw new InvalidConstraintException("Card " + e.Row["CardId"] + " is not stored.");
                base.OnRowChanging(e);
            }

            protected override DataTable CreateInstance() { return new CardsLogDataTable(); }
            protected override Type GetRowType() { return typeof(CardsLogRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CardsLogRow(builder); }
        }

        public class CardsRow : DataRow
        {
            internal CardsRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Each accessor casts the stored value, and a DBNull value fails the cast; the
            /// Is...Null methods let callers test the text columns first.
            /// </summary>
            public string Id { get { return (string)this["Id"]; } set { this["Id"] = value; } }
            public bool Active { get { return (bool)this["Active"]; } set { this["Active"] = value; } }
            public string LastName { get { return (string)this["LastName"]; } set { this["LastName"] = value; } }
            public string FirstName { get { return (string)this["FirstName"]; } set { this["FirstName"] = value; } }
            public string Gender { get { return (string)this["Gender"]; } set { this["Gender"] = value; } }
            public string Address { get { return (string)this["Address"]; } set { this["Address"] = value; } }

            public bool IsLastNameNull() { return IsNull("LastName"); }
            public bool IsFirstNameNull() { return IsNull("FirstName"); }
            public bool IsGenderNull() { return IsNull("Gender"); }
            public bool IsAddressNull() { return IsNull("Address"); }

            public CardsLogRow[] GetCardsLogRows()
            {
                // The cast to CardsLogRow[] holds because the child table's GetRowType makes the
                // returned array of that type; a card with no visits gives an empty array.
                return (CardsLogRow[])GetChildRows(Table.ChildRelations["Cards_CardsLog"]);
            }
        }

        public class CardsLogRow : DataRow
        {
            internal CardsLogRow(DataRowBuilder builder) : base(builder) { }

            public int LogId { get { return (int)this["LogId"]; } set { this["LogId"] = value; } }
            public string CardId { get { return (string)this["CardId"]; } set { this["CardId"] = value; } }
            public DateTime Time { get { return (DateTime)this["Time"]; } set { this["Time"] = value; } }
            /// <summary>
            /// Null when no Cards row has this CardId, which OnRowChanging relies on.
            /// </summary>
            public CardsRow CardsRow { get { return (CardsRow)GetParentRow(Table.ParentRelations["Cards_CardsLog"]); } }
        }
    }
}

namespace Pelrinex.Data.ClubCardStorageDataSetTableAdapters
{
    /// <summary>
    /// Reads and writes the Cards table of a SQL Server database; the Photo column of the database
    /// maps to SerializedImage.
    /// </summary>
    public class CardsTableAdapter
    {
        /// <summary>
        /// The connection starts empty, so Connection must be set before GetData or Update.
        /// </summary>
        private readonly SqlDataAdapter _adapter = new SqlDataAdapter("SELECT * FROM Cards", new SqlConnection());

        public CardsTableAdapter()
        {
            // Photo is the one column renamed; the other database columns match the table's
            // columns by name.
            _adapter.TableMappings.Add("Table", "Cards").ColumnMappings.Add("Photo", "SerializedImage");
        }

        public SqlConnection Connection
        {
            get { return _adapter.SelectCommand.Connection; }
            set { _adapter.SelectCommand.Connection = value; }
        }

        public ClubCardStorageDataSet.CardsDataTable GetData()
        {
            ClubCardStorageDataSet.CardsDataTable table = new ClubCardStorageDataSet.CardsDataTable();
            _adapter.Fill(table);
            return table;
        }

        public int Update(ClubCardStorageDataSet.CardsDataTable table)
        {
            // The builder attaches to the adapter and derives the insert, update and delete
            // commands from the SELECT; this needs the primary key in the result.
            new SqlCommandBuilder(_adapter);
            // Returns the number of rows written.
            return _adapter.Update(table);
        }
    }
}
