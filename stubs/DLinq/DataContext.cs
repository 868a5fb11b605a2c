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

	public struct EntityRef<T> where T : class
	{
		T _entity;
		public T Entity
		{
			get { return _entity; }
			set { _entity = value; }
		}
	}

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
	/// The in-memory database of one connection string: one list of rows per entity type.
	/// </summary>
	internal class MemoryDatabase
	{
		static Dictionary<string, MemoryDatabase> _all = new Dictionary<string, MemoryDatabase>();

		public bool Exists;
		public Dictionary<Type, List<object>> Rows = new Dictionary<Type, List<object>>();

		public static MemoryDatabase Get(string connectionString)
		{
			string key = connectionString ?? "";
			lock (_all)
			{
				MemoryDatabase db;
				if (!_all.TryGetValue(key, out db))
				{
					db = new MemoryDatabase();
					_all[key] = db;
				}
				return db;
			}
		}

		public List<object> RowsOf(Type type)
		{
			List<object> rows;
			if (!Rows.TryGetValue(type, out rows))
			{
				rows = new List<object>();
				Rows[type] = rows;
			}
			return rows;
		}
	}

	public class DataContext
	{
		readonly string _connectionString;
		readonly MemoryDatabase _db;
		DbConnection _connection;
		// Pending changes of this context, each row with the entity type of its table.
		internal List<KeyValuePair<Type, object>> PendingAdds = new List<KeyValuePair<Type, object>>();
		internal List<KeyValuePair<Type, object>> PendingRemoves = new List<KeyValuePair<Type, object>>();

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

		internal MemoryDatabase Database { get { return _db; } }

		public DbConnection Connection
		{
			get
			{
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
			lock (_db) _db.Exists = true;
		}

		public void SubmitChanges()
		{
			SubmitChanges(ConflictMode.FailOnFirstConflict);
		}

		public void SubmitChanges(ConflictMode mode)
		{
			lock (_db)
			{
				if (!_db.Exists)
					throw new InvalidOperationException("The database does not exist.");
				foreach (KeyValuePair<Type, object> change in PendingRemoves)
					_db.RowsOf(change.Key).Remove(change.Value);
				foreach (KeyValuePair<Type, object> change in PendingAdds)
				{
					List<object> rows = _db.RowsOf(change.Key);
					if (rows.Contains(change.Value))
						continue;
					NumberAutoGen(change.Value, rows);
					rows.Add(change.Value);
				}
				PendingRemoves.Clear();
				PendingAdds.Clear();
				FillParents();
			}
		}

		public void RejectChanges()
		{
			lock (_db)
			{
				PendingAdds.Clear();
				PendingRemoves.Clear();
			}
		}

		static IEnumerable<KeyValuePair<MemberInfo, T>> Marked<T>(Type type) where T : Attribute
		{
			foreach (MemberInfo m in type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
			{
				if (m.MemberType != MemberTypes.Property && m.MemberType != MemberTypes.Field)
					continue;
				object[] attrs = m.GetCustomAttributes(typeof(T), true);
				if (attrs.Length > 0)
					yield return new KeyValuePair<MemberInfo, T>(m, (T) attrs[0]);
			}
		}

		static object GetMember(object row, MemberInfo m)
		{
			PropertyInfo p = m as PropertyInfo;
			return p != null ? p.GetValue(row, null) : ((FieldInfo) m).GetValue(row);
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
		static void NumberAutoGen(object row, List<object> rows)
		{
			foreach (KeyValuePair<MemberInfo, ColumnAttribute> col in Marked<ColumnAttribute>(row.GetType()))
			{
				if (!col.Value.AutoGen)
					continue;
				long max = 0;
				foreach (object other in rows)
					max = Math.Max(max, Convert.ToInt64(GetMember(other, col.Key)));
				if (col.Value.Storage != null)
				{
					FieldInfo f = StorageField(row.GetType(), col.Value.Storage);
					f.SetValue(row, Convert.ChangeType(max + 1, f.FieldType));
				}
				else if (col.Key is PropertyInfo)
				{
					PropertyInfo p = (PropertyInfo) col.Key;
					p.SetValue(row, Convert.ChangeType(max + 1, p.PropertyType), null);
				}
				else
				{
					FieldInfo f = (FieldInfo) col.Key;
					f.SetValue(row, Convert.ChangeType(max + 1, f.FieldType));
				}
			}
		}

		/// <summary>
		/// Links every empty parent EntityRef to the parent-table row whose Id column equals this row's ThisKey.
		/// </summary>
		void FillParents()
		{
			foreach (KeyValuePair<Type, List<object>> table in _db.Rows)
			{
				foreach (KeyValuePair<MemberInfo, AssociationAttribute> assoc in Marked<AssociationAttribute>(table.Key))
				{
					if (!assoc.Value.IsParent || assoc.Value.Storage == null || assoc.Value.ThisKey == null)
						continue;
					FieldInfo refField = StorageField(table.Key, assoc.Value.Storage);
					Type parentType = refField.FieldType.GetGenericArguments()[0];
					PropertyInfo entityProp = refField.FieldType.GetProperty("Entity");
					PropertyInfo thisKey = table.Key.GetProperty(assoc.Value.ThisKey);
					MemberInfo parentId = null;
					foreach (KeyValuePair<MemberInfo, ColumnAttribute> col in Marked<ColumnAttribute>(parentType))
						if (col.Value.Id)
							parentId = col.Key;
					if (parentId == null)
						continue;
					List<object> parents = _db.RowsOf(parentType);
					foreach (object row in table.Value)
					{
						object boxed = refField.GetValue(row);
						if (entityProp.GetValue(boxed, null) != null)
							continue;
						object key = thisKey.GetValue(row, null);
						foreach (object parent in parents)
						{
							if (object.Equals(GetMember(parent, parentId), key))
							{
								entityProp.SetValue(boxed, parent, null);
								refField.SetValue(row, boxed);
								break;
							}
						}
					}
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
			lock (_context.Database)
				_context.PendingAdds.Add(new KeyValuePair<Type, object>(typeof(T), entity));
		}

		public void RemoveAll(IEnumerable<T> entities)
		{
			List<T> copy = new List<T>(entities);
			lock (_context.Database)
				foreach (T entity in copy)
					_context.PendingRemoves.Add(new KeyValuePair<Type, object>(typeof(T), entity));
		}

		public IEnumerator<T> GetEnumerator()
		{
			List<T> rows = new List<T>();
			MemoryDatabase db = _context.Database;
			lock (db)
			{
				if (db.Exists)
					foreach (object row in db.RowsOf(typeof(T)))
						rows.Add((T) row);
			}
			return rows.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
