// Stand-in for the DLinq preview (System.Data.DLinq) and the SQL Server behind it: an in-memory database per connection string.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;

namespace System.Data.DLinq
{
	public enum ConflictMode { FailOnFirstConflict, ContinueOnConflict }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TableAttribute : Attribute
	{
		string _name;
		public string Name { get { return _name; } set { _name = value; } }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class ColumnAttribute : Attribute
	{
		string _storage, _dbType;
		bool _id, _autoGen;
		public string Storage { get { return _storage; } set { _storage = value; } }
		public string DBType { get { return _dbType; } set { _dbType = value; } }
		public bool Id { get { return _id; } set { _id = value; } }
		public bool AutoGen { get { return _autoGen; } set { _autoGen = value; } }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class AssociationAttribute : Attribute
	{
		string _storage, _thisKey, _otherKey;
		bool _isParent;
		public string Storage { get { return _storage; } set { _storage = value; } }
		public string ThisKey { get { return _thisKey; } set { _thisKey = value; } }
		public string OtherKey { get { return _otherKey; } set { _otherKey = value; } }
		public bool IsParent { get { return _isParent; } set { _isParent = value; } }
	}

	/// <summary>
	/// Entity is only a holder here and loads nothing when read, where DLinq loads the parent on
	/// first access; the context fills it eagerly instead, through FillParents.
	/// </summary>
	public struct EntityRef<T> where T : class
	{
		T _entity;
		public T Entity
		{
			get { return _entity; }
			set { _entity = value; }
		}
	}

	/// <summary>
	/// The context never loads child rows into this set, and Assign only copies another set's
	/// items; DLinq's EntitySet loads the children on first enumeration.
	/// </summary>
	public class EntitySet<T> : IEnumerable<T> where T : class
	{
		List<T> _items = new List<T>();

		public void Assign(EntitySet<T> other)
		{
			if (other == this)
				return;
			_items.Clear();
			if (other != null)
				_items.AddRange(other._items);
		}

		public IEnumerator<T> GetEnumerator() { return _items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>
	/// The in-memory database of one connection string: per entity type, its rows as column values.
	/// </summary>
	internal class MemoryDatabase
	{
		static Dictionary<string, MemoryDatabase> _all = new Dictionary<string, MemoryDatabase>();

		public bool Exists;
		Dictionary<Type, List<Dictionary<string, object>>> _rows = new Dictionary<Type, List<Dictionary<string, object>>>();

		public static MemoryDatabase Get(string connectionString)
		{
			lock (_all)
			{
				MemoryDatabase db;
				if (!_all.TryGetValue(connectionString ?? "", out db))
					_all[connectionString ?? ""] = db = new MemoryDatabase();
				return db;
			}
		}

		public List<Dictionary<string, object>> RowsOf(Type type)
		{
			List<Dictionary<string, object>> rows;
			if (!_rows.TryGetValue(type, out rows))
				_rows[type] = rows = new List<Dictionary<string, object>>();
			return rows;
		}
	}

	/// <summary>
	/// Reads the rows of its tables into entities of its own, one per row (identity map), and
	/// writes the changes of those entities, its adds and its removes back on SubmitChanges.
	/// </summary>
	public class DataContext
	{
		readonly string _connectionString;
		readonly MemoryDatabase _db;
		DbConnection _connection;
		readonly Dictionary<Type, Dictionary<object, object>> _identity = new Dictionary<Type, Dictionary<object, object>>();
		// Per entity, its column values as read or last submitted by this context.
		readonly Dictionary<object, Dictionary<string, object>> _read = new Dictionary<object, Dictionary<string, object>>();
		readonly List<KeyValuePair<Type, object>> _adds = new List<KeyValuePair<Type, object>>();
		readonly List<KeyValuePair<Type, object>> _removes = new List<KeyValuePair<Type, object>>();

		public DataContext(string connectionString)
		{
			_connectionString = connectionString;
			_db = MemoryDatabase.Get(connectionString);
			foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type ft = field.FieldType;
				if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(Table<>))
					field.SetValue(this, Activator.CreateInstance(ft, BindingFlags.NonPublic | BindingFlags.Instance,
						null, new object[] { this }, null));
			}
		}

		public DbConnection Connection
		{
			get
			{
				// Nothing in this context opens or uses the connection: every row lives in the
				// in-process MemoryDatabase of this connection string, where DLinq sends its SQL
				// over the connection.
				if (_connection == null)
					_connection = new SqlConnection(_connectionString);
				return _connection;
			}
		}

		public bool DatabaseExists()
		{
			lock (_db) return _db.Exists;
		}

		public void CreateDatabase()
		{
			// Only a flag is set: no schema is made and the data last only as long as the process,
			// where DLinq creates the database and its tables on the server.
			lock (_db) _db.Exists = true;
		}

		internal void Pending(bool add, Type type, object entity)
		{
			lock (_db)
				(add ? _adds : _removes).Add(new KeyValuePair<Type, object>(type, entity));
		}

		internal List<T> Read<T>()
		{
			List<T> result = new List<T>();
			lock (_db)
				if (_db.Exists)
					foreach (Dictionary<string, object> row in _db.RowsOf(typeof(T)))
						result.Add((T) Materialize(typeof(T), row));
			return result;
		}

		public void SubmitChanges()
		{
			SubmitChanges(ConflictMode.FailOnFirstConflict);
		}

		/// <summary>
		/// mode is ignored and no change conflict is ever raised: a changed value overwrites the
		/// row whatever it now holds, where DLinq checks the original values of updated rows.
		/// </summary>
		public void SubmitChanges(ConflictMode mode)
		{
			lock (_db)
			{
				if (!_db.Exists)
					throw new InvalidOperationException("The database does not exist.");
				CheckPrimaryKeys();
				foreach (KeyValuePair<Type, object> change in _removes)
				{
					object key = Key(change.Value);
					_db.RowsOf(change.Key).Remove(Row(change.Key, key));
					Identity(change.Key).Remove(key);
				}
				foreach (KeyValuePair<Type, object> change in _adds)
				{
					NumberAutoGen(change.Value, _db.RowsOf(change.Key));
					_db.RowsOf(change.Key).Add(Snapshot(change.Value));
					Identity(change.Key)[Key(change.Value)] = change.Value;
					_read[change.Value] = Snapshot(change.Value);
				}
				_removes.Clear();
				_adds.Clear();
				// Every entity this context holds writes the values it changed back to its row and gets
				// its parents; copies are walked, since linking a parent may read it into the map.
				foreach (KeyValuePair<Type, Dictionary<object, object>> table in new List<KeyValuePair<Type, Dictionary<object, object>>>(_identity))
				{
					foreach (object entity in new List<object>(table.Value.Values))
					{
						Dictionary<string, object> row = Row(table.Key, Key(entity));
						Dictionary<string, object> read = _read[entity];
						if (row != null)
							foreach (KeyValuePair<string, object> column in Snapshot(entity))
								if (!StructuralComparisons.StructuralEqualityComparer.Equals(column.Value, read[column.Key]))
									row[column.Key] = read[column.Key] = column.Value;
						FillParents(entity);
					}
				}
			}
		}

		public void RejectChanges()
		{
			lock (_db)
			{
				_adds.Clear();
				_removes.Clear();
			}
		}

		/// <summary>
		/// Refuses the whole submit when a new row repeats the Id column of a stored row, as the
		/// primary key does on the server; the changes stay pending.
		/// </summary>
		void CheckPrimaryKeys()
		{
			foreach (KeyValuePair<Type, object> change in _adds)
			{
				MemberInfo id = IdColumn(change.Key);
				if (id == null || Column(id).AutoGen)
					continue;
				object key = Key(change.Value);
				bool removed = _removes.Exists(r => r.Key == change.Key && object.Equals(Key(r.Value), key));
				// The clash is raised as InvalidOperationException, not as the SqlException the
				// server would send.
				if (!removed && Row(change.Key, key) != null)
					throw new InvalidOperationException("Violation of PRIMARY KEY: " + key);
			}
		}

		/// <summary>
		/// The stored row of the type whose Id column holds the key, or null.
		/// </summary>
		Dictionary<string, object> Row(Type type, object key)
		{
			return _db.RowsOf(type).Find(r => object.Equals(r[IdColumn(type).Name], key));
		}

		Dictionary<object, object> Identity(Type type)
		{
			Dictionary<object, object> map;
			if (!_identity.TryGetValue(type, out map))
				_identity[type] = map = new Dictionary<object, object>();
			return map;
		}

		object Materialize(Type type, Dictionary<string, object> row)
		{
			object key = row[IdColumn(type).Name];
			object entity;
			if (Identity(type).TryGetValue(key, out entity))
				return entity;
			entity = Activator.CreateInstance(type, true);
			foreach (MemberInfo m in Columns(type))
				SetMember(entity, m, row[m.Name]);
			Identity(type)[key] = entity;
			_read[entity] = Snapshot(entity);
			FillParents(entity);
			return entity;
		}

		static Dictionary<string, object> Snapshot(object entity)
		{
			Dictionary<string, object> row = new Dictionary<string, object>();
			foreach (MemberInfo m in Columns(entity.GetType()))
				row[m.Name] = GetMember(entity, m);
			return row;
		}

		static ColumnAttribute Column(MemberInfo m)
		{
			return (ColumnAttribute) Attribute.GetCustomAttribute(m, typeof(ColumnAttribute));
		}

		static IEnumerable<MemberInfo> Columns(Type type)
		{
			foreach (MemberInfo m in type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
				if ((m.MemberType == MemberTypes.Property || m.MemberType == MemberTypes.Field) && Column(m) != null)
					yield return m;
		}

		static MemberInfo IdColumn(Type type)
		{
			foreach (MemberInfo m in Columns(type))
				if (Column(m).Id)
					return m;
			return null;
		}

		static object Key(object entity)
		{
			return GetMember(entity, IdColumn(entity.GetType()));
		}

		// A column with Storage is read and written through that field, else through the member.
		static object GetMember(object entity, MemberInfo m)
		{
			string storage = Column(m).Storage;
			if (storage != null)
				return StorageField(entity.GetType(), storage).GetValue(entity);
			PropertyInfo p = m as PropertyInfo;
			return p != null ? p.GetValue(entity, null) : ((FieldInfo) m).GetValue(entity);
		}

		static void SetMember(object entity, MemberInfo m, object value)
		{
			string storage = Column(m).Storage;
			if (storage != null)
				StorageField(entity.GetType(), storage).SetValue(entity, value);
			else if (m is PropertyInfo)
				((PropertyInfo) m).SetValue(entity, value, null);
			else
				((FieldInfo) m).SetValue(entity, value);
		}

		static FieldInfo StorageField(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (f != null)
					return f;
			}
			throw new InvalidOperationException("No storage field " + name + " on " + type.Name);
		}

		/// <summary>
		/// Gives each AutoGen column of a new row the table's highest value plus one.
		/// </summary>
		static void NumberAutoGen(object entity, List<Dictionary<string, object>> rows)
		{
			foreach (MemberInfo m in Columns(entity.GetType()))
			{
				if (!Column(m).AutoGen)
					continue;
				// Numbering from the current maximum reuses freed numbers: with rows 1, 2 and 3,
				// removing row 3 gives the next added row 3 again, where a SQL Server identity
				// column would give 4. Several adds in one submit get consecutive numbers, since
				// each row is stored before the next is numbered.
				long max = 0;
				foreach (Dictionary<string, object> row in rows)
					max = Math.Max(max, Convert.ToInt64(row[m.Name]));
				SetMember(entity, m, Convert.ChangeType(max + 1, Column(m).Storage != null
					? StorageField(entity.GetType(), Column(m).Storage).FieldType : ((PropertyInfo) m).PropertyType));
			}
		}

		/// <summary>
		/// Links each empty parent EntityRef of the entity to this context's entity of the parent
		/// row whose Id column equals the entity's ThisKey.
		/// </summary>
		void FillParents(object entity)
		{
			Type type = entity.GetType();
			foreach (MemberInfo m in type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
			{
				AssociationAttribute assoc = (AssociationAttribute) Attribute.GetCustomAttribute(m, typeof(AssociationAttribute));
				if (assoc == null || !assoc.IsParent || assoc.Storage == null || assoc.ThisKey == null)
					continue;
				FieldInfo refField = StorageField(type, assoc.Storage);
				Type parentType = refField.FieldType.GetGenericArguments()[0];
				PropertyInfo entityProp = refField.FieldType.GetProperty("Entity");
				object boxed = refField.GetValue(entity);
				if (entityProp.GetValue(boxed, null) != null)
					continue;
				Dictionary<string, object> row = Row(parentType, type.GetProperty(assoc.ThisKey).GetValue(entity, null));
				if (row != null)
				{
					entityProp.SetValue(boxed, Materialize(parentType, row), null);
					refField.SetValue(entity, boxed);
				}
			}
		}
	}

	public class Table<T> : IEnumerable<T> where T : class
	{
		readonly DataContext _context;

		internal Table(DataContext context)
		{
			_context = context;
		}

		public void Add(T entity)
		{
			if (entity == null)
				throw new ArgumentNullException("entity");
			_context.Pending(true, typeof(T), entity);
		}

		public void RemoveAll(IEnumerable<T> entities)
		{
			foreach (T entity in new List<T>(entities))
				_context.Pending(false, typeof(T), entity);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _context.Read<T>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
