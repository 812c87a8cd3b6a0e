/*
 * Presents one SQLite table or view, whose schema SqlHelper derives from T, as a list that fetches
 * rows on demand instead of holding them all in memory. Opening a file registers the type's schema
 * in the shared ConnectionItem list, so several collections over one file reuse one open
 * connection, counted and closed by Dispose when its last user leaves. IndexToId maps list
 * positions to primary key values in ascending key order under the current QueryCondition, and
 * indexing turns a position into a keyed SELECT, caching the loaded object. Loaded items that
 * raise PropertyChanged are queued in ChangedItems until Commit writes them back, and mutating
 * members rebuild the map and raise CollectionChanged. SQLiteEnumerator walks rows by asking for
 * the next key above the last one seen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Dapper;

namespace Shared.Data.SQLite
{
	public class SQLiteCollection<T> : ICollection<T>, IReadOnlyCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged, IEnumerable, ICollection, IList, IDisposable
	{
		#region Constructor
		/// <summary>
		/// Sets up schema, lock and an empty map but no connection, so database members need
		/// OpenDatabase first; ChangedItems and CachedItems stay null until then.
		/// </summary>
		public SQLiteCollection()
		{
			Initialize();
		}

		/// <summary>
		/// The bool from OpenDatabase is dropped; when it returns false before Initialize, this
		/// instance keeps no schema, map or connection.
		/// </summary>
		public SQLiteCollection(string filename, bool connectiononly = false)
		{
			OpenDatabase(filename, connectiononly);
		}
		#endregion

		#region Property
		/// <summary>
		/// Key is the zero-based list position, value the row's primary key, filled in ascending
		/// key order by UpdateIndexToIdMap. Example: rows with IDs 3, 7, 9 give 0→3, 1→7, 2→9.
		/// </summary>
		private SortedList<int, int> IndexToId { get; set; }
		private Type type { get; set; }
		private Object sysLock { get; set; }
		private TableSchema TableSchema { get; set; }
		private ColumnSchema PrimaryColumnSchema { get; set; }
		public string ConnectionString { get; set; }
		public SQLiteConnection Connection { get; set; }
		/// <summary>
		/// Items edited since the last Commit, keyed by ID; a later edit of the same ID replaces
		/// the entry, so each row is written once.
		/// </summary>
		private Dictionary<int, T> ChangedItems { get; set; }
		/// <summary>
		/// Objects already loaded or added, keyed by ID, which the indexer returns without a query;
		/// emptied whenever QueryCondition is set.
		/// </summary>
		private Dictionary<int, T> CachedItems { get; set; }
		private string FileName { get; set; }
		public DataContext DataContext { get; set; }


		#endregion

		#region Database Open/Close
		/// <summary>
		/// Returns false and changes nothing when the shared entry for this file already lists T's
		/// schema, so a file holds one collection per table type. Otherwise it reuses or creates
		/// the connection and counts this user, then returns false if neither table nor view
		/// exists, with the connection still registered, and loads the key map. connectionOnly
		/// skips that check and the map load, which lets a caller run CreateTable next.
		/// </summary>
		public bool OpenDatabase(string filename, bool connectionOnly = false)
		{
			ConnectionItem item = ConnectionItem.ConnectionList.Find(n => n.FileName == filename);

			if (item != null && item.Schemas.Contains(SqlHelper.GetSchema(typeof(T))))
				return false;

			// Created here rather than in Initialize, so only opened instances have them.
			ChangedItems = new Dictionary<int, T>();
			CachedItems = new Dictionary<int, T>();
			
			// Initialize sets QueryCondition, whose setter runs Commit and UpdateIndexToIdMap; on
			// a first open both return at once, since nothing is pending and Connection is still
			// unassigned.
			Initialize();

			if (item == null)
			{
				SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder
				{
					DataSource = filename,
					JournalMode = SQLiteJournalModeEnum.Default,
					SyncMode = SynchronizationModes.Normal,
					Pooling = true,
				};

				ConnectionString = builder.ToString();

				Connection = new SQLiteConnection(ConnectionString);

				Connection.Open();

				ConnectionItem itm = new ConnectionItem();
				itm.Count = 1;
				itm.FileName = filename;
				itm.Connection = Connection;
				itm.Schemas.Add(SqlHelper.GetSchema(typeof(T)));
				ConnectionItem.ConnectionList.Add(itm);
			}
			else
			{
				Connection = item.Connection;
				item.Schemas.Add(SqlHelper.GetSchema(typeof(T)));
				// Counts the collections sharing this connection; Dispose closes it when the count
				// returns to zero.
				Interlocked.Increment(ref item.Count);
			}

			DataContext = new DataContext(Connection);

			FileName = filename;

			if (connectionOnly) return true;

			if (!IsTableExist() && !IsViewExist())
				return false;

			UpdateIndexToIdMap();


			return true;
		}

		/// <summary>
		/// Resets per-instance state from T's schema; PrimaryColumnSchema supplies the key column
		/// and property behind every query and ID assignment, and the Dapper handlers are
		/// registered process-wide on each call.
		/// </summary>
		private void Initialize()
		{
			eventPropertyChangeArgCache = new Dictionary<string, PropertyChangedEventArgs>();
			Dapper.SqlMapper.AddTypeHandler(new DateTimeTypeHandler());
			Dapper.SqlMapper.AddTypeHandler(new DateTimeOffsetTypeHandler());
			Dapper.SqlMapper.AddTypeHandler(new GuidTypeHandler());
			sysLock = new object();
			type = typeof(T);
			TableSchema = SqlHelper.GetSchema(type);
			PrimaryColumnSchema = SqlHelper.GetPrimaryKey(type);				
			IndexToId = new SortedList<int, int>();
			DataContext = null;
			QueryCondition = null;
		}

		/// <summary>
		/// Removes T's schema from the shared entry, so the file can be opened again for T, and
		/// closes the connection only when the user count reaches zero.
		/// </summary>
		public void Dispose()
		{
			if (Connection != null)
			{
				ConnectionItem item = ConnectionItem.ConnectionList.Find(n => n.FileName == FileName);
				item.Schemas.Remove(TableSchema);
				Interlocked.Decrement(ref item.Count);

				if (item.Count == 0)
				{
					Connection.Close();
					Connection.Dispose();
					ConnectionItem.ConnectionList.Remove(item);
				}

				Connection = null;
			}

			if (DataContext != null)
				DataContext.Dispose();
		}
		#endregion
		#region Query
		string _QueryCondition = null;
		/// <summary>
		/// Raw SQL placed after WHERE or AND in the select, map and enumeration queries. Setting it
		/// commits pending edits first, drops cached objects, rebuilds the position map and raises
		/// Reset so bound views reload. Example: "Age &gt; 30" makes position 0 the smallest ID
		/// whose Age is over 30.
		/// </summary>
		public string QueryCondition
		{
			get
			{
				return _QueryCondition;
			}
			set
			{
				Commit();

				CachedItems?.Clear();

				_QueryCondition = value;

				UpdateIndexToIdMap();

				CollectionChanged?.Invoke(
						this,
						new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
					);
			}
		}
		#endregion

		#region Face Method
		/// <summary>
		/// Each edited item goes through the UPDATE from SqlHelper, with its ID value appended as
		/// "= id"; the item's properties fill the named parameters. The map is rebuilt afterwards
		/// because the edits may change which rows match QueryCondition.
		/// </summary>
		public void Commit()
		{
			if (ChangedItems?.Count > 0)
			{
				foreach (T item in ChangedItems.Values)
				{
					string sql = SqlHelper.BuildUpdateQuery(typeof(T), true, true, null);

					var v = type.GetProperty("ID").GetValue(item);

					sql += string.Format(" = {0}", v);

					Connection.Execute(sql, item);
				}

				ChangedItems.Clear();

				UpdateIndexToIdMap();
			}
		}

		/// <summary>
		/// Builds the table from T's schema; call it after opening with connectionOnly, since a
		/// plain open returns false before loading the map when the table is missing.
		/// </summary>
		public void CreateTable()
		{
			string sql = SqlHelper.BuildCreateTableQuery(type);

			Connection.Execute(sql);
		}

		public void DropTable()
		{
			string sql = SqlHelper.BuildDropTableQuery(type);

			Connection.Execute(sql);
		}

		bool? _istable = null;
		/// <summary>
		/// Asks sqlite_master for a table with the schema's name; COUNT(*) is 1 on a match, and the
		/// answer is false when there is no connection.
		/// </summary>
		public bool IsTableExist()
		{
			if (!_istable.HasValue)
			{
				string sql = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name";

				var r = Connection?.Query<int>(sql, new { name = TableSchema.Table.Name });

				if (r != null && r.Any() && r.First() == 1)
					return true;

				else
					return false;
			}
			else
			{
				return _istable.Value;
			}
		}

		bool? _isview = null;
		/// <summary>
		/// Same check for a view; the indexer setter uses it to skip the UPDATE, since SQLite views
		/// take no UPDATE without triggers.
		/// </summary>
		public bool IsViewExist()
		{
			if (!_isview.HasValue)
			{
				string sql = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'view' AND name = @name";

				var r = Connection?.Query<int>(sql, new { name = TableSchema.Table.Name });

				if (r != null && r.Any() && r.First() == 1)
					return true;

				else
					return false;
			}
			else
			{
				return _isview.Value;
			}
		}

		/// <summary>
		/// Reloads every matching primary key in ascending order and renumbers positions from 0, so
		/// deleting a row shifts all later positions down by one. Sets _Count and returns the
		/// largest ID, or 0 with no rows or no connection. Example: IDs 2, 5, 8 give Count 3 and
		/// return 8.
		/// </summary>
		private int UpdateIndexToIdMap()
		{
			int maxid = 0;
			int index = 0;

			if (Connection == null || IndexToId == null)
				return 0;
			string sql = "SELECT " + PrimaryColumnSchema.Column.Name + " FROM " + TableSchema.Table.Name;

			if (!string.IsNullOrEmpty(QueryCondition))
				sql += " WHERE " + QueryCondition;

			sql += " ORDER BY " + PrimaryColumnSchema.Column.Name + ";";

			var l = Connection.Query<int>(sql);

			IndexToId.Clear();

			foreach (var i in l)
			{
				IndexToId.Add(index++, i);
				maxid = Math.Max(maxid, i);
			}

			_Count = IndexToId.Count;

			return maxid;
		}

		#endregion

		#region INotifyPropertyChanged
		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				PropertyChangedEventArgs e = this.GetPropertyChangedEventArgs(propertyName);
				handler(this, e);
			}
		}

		/// <summary>
		/// Hands out one shared args object per property name, created under sysLock on first
		/// request, so repeated notifications allocate nothing.
		/// </summary>
		public PropertyChangedEventArgs GetPropertyChangedEventArgs(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentException("propertyName cannot be null or empty.");
			}

			PropertyChangedEventArgs args;

			lock (this.sysLock)
			{
				if (!this.eventPropertyChangeArgCache.TryGetValue(propertyName, out args))
				{
					this.eventPropertyChangeArgCache.Add(propertyName, args = new PropertyChangedEventArgs(propertyName));
				}
			}

			return args;
		}

		/// <summary>
		/// Subscribed to every item loaded, added or assigned. Stores the sender under its ID in
		/// ChangedItems for the next Commit and in CachedItems, so the indexer returns the edited
		/// object instead of rereading the row.
		/// </summary>
		private void SQLiteCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			int v = Convert.ToInt32(type.GetProperty("ID").GetValue(sender));
			
			if (ChangedItems.ContainsKey(v))
			{
				ChangedItems.Remove(v);
				ChangedItems.Add(v, (T)sender);
			}
			else
			{
				ChangedItems.Add(v, (T)sender);
			}

			if (CachedItems.ContainsKey(v))
			{
				CachedItems.Remove(v);
				CachedItems.Add(v, (T)sender);
			}
			else
			{
				CachedItems.Add(v, (T)sender);

			}
		}
		#endregion

		#region Collection
		private Dictionary<string, PropertyChangedEventArgs> eventPropertyChangeArgCache;

		private SourceType sourceType;

		// CollectionChanged Event Handler
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// -1 means the map was never loaded; Count then reports 0.
		/// </summary>
		int _Count = -1;
		public int Count
		{
			get
			{
				if (_Count == -1)
					return 0;

				else
					return _Count;
			}
		}

		public bool IsSynchronized => true;

		public object SyncRoot => sysLock;

		public void CopyTo(Array array, int index)
		{
			if (IsReadOnly)
				throw new ReadOnlyException();

			if (array == null)
				throw new ArgumentNullException();

			if (array.Length != array.GetLength(0))
				throw new ArgumentException();

			if (index < 0)
				throw new ArgumentOutOfRangeException();

			throw new NotSupportedException();
		}

		/// <summary>
		/// Appends up to count rows to list and returns how many were added. index is compared with
		/// " &gt;= " against the generated select, not used as a position, and QueryCondition is
		/// joined with AND.
		/// </summary>
		public int CopyTo(List<T> list, int index, int count)
		{
			string sql = SqlHelper.BuildSelectQuery(typeof(T), false, true, null);

			sql += string.Format(" >= {0}", index);

			if (!string.IsNullOrEmpty(QueryCondition))
				sql += " AND " + QueryCondition;

			sql += string.Format(" LIMIT {0};", count);

			List<T> reader = Connection.Query<T>(sql).ToList();

			foreach (var item in reader)
			{
				list.Add(item);
			}

			return reader.Count;
		}

		/// <summary>
		/// Same query as the List&lt;T&gt; overload, appending to a Collection&lt;T&gt;.
		/// </summary>
		public int CopyTo(Collection<T> list, int index, int count)
		{
			string sql = SqlHelper.BuildSelectQuery(typeof(T), false, true, null);

			sql += string.Format(" >= {0}", index);

			if (!string.IsNullOrEmpty(QueryCondition))
				sql += " AND " + QueryCondition;

			sql += string.Format(" LIMIT {0};", count);

			List<T> reader = Connection.Query<T>(sql).ToList();

			foreach (var item in reader)
			{
				list.Add(item);
			}

			return reader.Count;
		}

		/// <summary>
		/// Same query again; the ObservableCollection raises its own change event for each appended
		/// row.
		/// </summary>
		public int CopyTo(ObservableCollection<T> list, int index, int count)
		{
			string sql = SqlHelper.BuildSelectQuery(typeof(T), false, true, null);

			sql += string.Format(" >= {0}", index);

			if (!string.IsNullOrEmpty(QueryCondition))
				sql += " AND " + QueryCondition;

			sql += string.Format(" LIMIT {0};", count);

			List<T> reader = Connection.Query<T>(sql).ToList();

			foreach (var item in reader)
			{
				list.Add(item);
			}

			return reader.Count;
		}

		bool _isreadonly = false;
		/// <summary>
		/// Checked by Add, AddRange, Remove, RemoveAt, Insert and the indexer setter;
		/// PropertyChanged fires only on an actual change.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return _isreadonly;
			}
			set
			{
				if (_isreadonly != value)
				{
					_isreadonly = value;
					RaisePropertyChanged("IsReadOnly");
				}
			}
		}

		/// <summary>
		/// Inserts the item, rebuilds the map, then always writes LastInsertRowId of the shared
		/// connection into the key property and subscribes to its edits. The item is not cached, so
		/// a later read by position loads a fresh object.
		/// </summary>
		public void Add(T item)
		{
			if (IsReadOnly)
				throw new ReadOnlyException();

			string sql = SqlHelper.BuildInsertQuery(typeof(T), false);

			Connection.Execute(sql, item);

			UpdateIndexToIdMap();

			int id = (int)Connection.LastInsertRowId;

			PrimaryColumnSchema.Property.SetValue(item, id);

			if (item is INotifyPropertyChanged)
			{
				(item as INotifyPropertyChanged).PropertyChanged += SQLiteCollection_PropertyChanged;
			}

			CollectionChanged?.Invoke(
						this,
						new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item)
					);
		}

		/// <summary>
		/// Unlike the generic Add, keeps a nonzero ID already on the item and only assigns
		/// LastInsertRowId when ID is 0. Returns the new position from the rebuilt map, or -1 when
		/// the row falls outside QueryCondition.
		/// </summary>
		public int Add(object item)
		{
			if (IsReadOnly)
				throw new ReadOnlyException();

			int id = Convert.ToInt32(type.GetProperty("ID").GetValue(item));

			string sql = SqlHelper.BuildInsertQuery(typeof(T), false);

			Connection.Execute(sql, item);

			UpdateIndexToIdMap();

			if (id == 0)
			{
				id = (int)Connection.LastInsertRowId;
				PrimaryColumnSchema.Property.SetValue(item, id);
			}

			if (item is INotifyPropertyChanged)
			{
				(item as INotifyPropertyChanged).PropertyChanged += SQLiteCollection_PropertyChanged;
			}

			CollectionChanged?.Invoke(
						this,
						new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item)
					);
			return GetIndex(id);
		}

		/// <summary>
		/// All inserts share one transaction: if any insert throws, the using block disposes the
		/// uncommitted transaction, so no row from the batch is kept. The map is rebuilt once,
		/// after the commit.
		/// </summary>
		public void AddRange(IEnumerable<T> items)
		{
			if (IsReadOnly)
				throw new ReadOnlyException();

			string sql = SqlHelper.BuildInsertQuery(typeof(T), false);

			using (SQLiteTransaction transaction = Connection.BeginTransaction())
			{
				foreach (T item in items)
				{
					int id = Convert.ToInt32(type.GetProperty("ID").GetValue(item));

					Connection.Execute(sql, item, transaction);

					if (id == 0)
					{
						id = (int)Connection.LastInsertRowId;
						PrimaryColumnSchema.Property.SetValue(item, id);
					}

					// Caching lets the indexer return these instances without a read;
					// Dictionary.Add throws on an ID already cached.
					CachedItems.Add(id, item);

					if (item is INotifyPropertyChanged)
					{
						(item as INotifyPropertyChanged).PropertyChanged += SQLiteCollection_PropertyChanged;
					}
				}

				transaction.Commit();
			}

			UpdateIndexToIdMap();

			// A batch is reported as a Reset, since views take one item per Add.
			CollectionChanged?.Invoke(
					this,
					new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
			);
		}

		public void Clear()
		{
			CollectionChanged?.Invoke(
					this,
					new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
			);
		}

		public bool Contains(T item)
		{
			throw new NotSupportedException();
		}

		public bool Contains(object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Copies every position through the indexer, so each uncached row costs one query and
		/// becomes cached; SetValue throws once the array runs out of room.
		/// </summary>
		public void CopyTo(T[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException();

			if (array.Length != array.GetLength(0))
				throw new ArgumentException();

			if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException();

			for (int i = 0; i < Count; i++)
			{
				array.SetValue(this[i], i + arrayIndex);
			}
		}

		/// <summary>
		/// Deletes with SQL SqlHelper builds from the item itself and returns true only when
		/// exactly one row went; the Remove event carries no index.
		/// </summary>
		public bool Remove(T item)
		{
			if (IsReadOnly)
				throw new ReadOnlyException();

			string sql = SqlHelper.BuildDeleteQuery(typeof(T), false, item);

			int n = Connection.Execute(sql) == 1 ? 1 : 0;

			UpdateIndexToIdMap();

			int v = Convert.ToInt32(type.GetProperty("ID").GetValue(item));

			if (CachedItems.ContainsKey(v))
			{
				CachedItems.Remove(v);
			}
			
			CollectionChanged?.Invoke(
					this,
					new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item)
			);
			return n != 0;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new SQLiteEnumerator<T>(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool IsFixedSize => false;

		/// <summary>
		/// Getter: the position is turned into an ID through IndexToId, which throws outside
		/// 0..Count-1; a cached object wins, otherwise that row is selected under QueryCondition,
		/// subscribed to and cached. Example: with 0→3, 1→7, index 1 loads the row with ID 7.
		/// </summary>
		public object this[int index]
		{
			get
			{
				string sql = SqlHelper.BuildSelectQuery(typeof(T), true, true, null);

				if (CachedItems.ContainsKey(IndexToId[index]))
					return CachedItems[IndexToId[index]];

				if (string.IsNullOrEmpty(QueryCondition))
					sql += string.Format(" = {0};", IndexToId[index]);

				else
					sql += string.Format(" = {0} AND {1};", IndexToId[index], QueryCondition);

				var v = Connection.Query<T>(sql).First();

				if (v is INotifyPropertyChanged)
					(v as INotifyPropertyChanged).PropertyChanged += SQLiteCollection_PropertyChanged;

				CachedItems.Add(IndexToId[index], v);

				return v;
			}
			// Setter: the replaced item is read from the cache, which throws unless that position
			// was read first; the UPDATE targets the ID mapped at that position.
			set
			{
				if (IsReadOnly)
					throw new ReadOnlyException();

				var old = CachedItems[IndexToId[index]];

				if (!IsViewExist())
				{
					string sql = SqlHelper.BuildUpdateQuery(typeof(T), true, true, null);

					sql += string.Format(" = {0}", IndexToId[index]);

					Connection.Execute(sql, value);
				}

				if (value is INotifyPropertyChanged)
				{
					(value as INotifyPropertyChanged).PropertyChanged += SQLiteCollection_PropertyChanged;
				}

				CollectionChanged?.Invoke(
					this,
					new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old)
				);
			}
		}

		/// <summary>
		/// Position of the item's ID in the current map, or -1 if the ID is not mapped.
		/// </summary>
		public int IndexOf(T item)
		{
			int id = Convert.ToInt32(type.GetProperty("ID").GetValue(item));
			return IndexToId.IndexOfValue(id);
		}

		public int IndexOf(object value)
		{
			int id = Convert.ToInt32(value.GetType().GetProperty("ID").GetValue(value));
			return IndexToId.IndexOfValue(id);
		}

		public void Insert(int index, T item)
		{
			if (IsReadOnly)
				throw new ReadOnlyException();

			throw new NotSupportedException();
		}

		public void Insert(int index, object value)
		{
			if (IsReadOnly)
				throw new ReadOnlyException();

			throw new NotSupportedException();
		}

		public void Remove(object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The item is read before the delete so the Remove event can carry it with its old index.
		/// </summary>
		public void RemoveAt(int index)
		{
			if (IsReadOnly)
				throw new ReadOnlyException();

			string sql = SqlHelper.BuildDeleteQuery(typeof(T), true, null);

			int id = IndexToId[index];

			object item = this[index];

			sql += string.Format(" = {0}", id);

			Connection.Execute(sql);

			UpdateIndexToIdMap();

			if (CachedItems.ContainsKey(id))
			{
				CachedItems.Remove(id);
			}

			CollectionChanged?.Invoke(
					this,
					new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index)
			);
		}
		#endregion

		/// <summary>
		/// Position of a primary key value in the current map, or -1 if absent.
		/// </summary>
		public int GetIndex(int ID)
		{
			return IndexToId.IndexOfValue(ID);
		}
	}

	/// <summary>
	/// Each MoveNext runs a SqlHelper key query with "&gt; last key" and LIMIT 1, takes its first
	/// value as the new key, then loads that row, stopping once the key equals indexMax taken at
	/// construction.
	/// </summary>
	public class SQLiteEnumerator<T> : IEnumerator<T>
	{
		public object[] value;
		public int index;
		public int indexMax;

		SQLiteCollection<T> collection;

		/// <summary>
		/// When no table exists, or any query throws, index and indexMax both stay 0, so the first
		/// MoveNext returns false.
		/// </summary>
		public SQLiteEnumerator(SQLiteCollection<T> _collection)
		{
			collection = _collection;

			if (!collection.IsTableExist())
			{
				current = null;
				return;
			}
			
			try
			{
				string queryMax = SqlHelper.BuildMaxPrimaryQuery(typeof(T));

				if (!string.IsNullOrEmpty(collection.QueryCondition))
					queryMax += " WHERE " + collection.QueryCondition;

				var e = collection.Connection.Query<int>(queryMax);

				indexMax = e.First();

				// Starting at -1 makes the first key query match every key from 0 up.
				index = -1;
			}
			catch (Exception)
			{
			}
		}

		public void Dispose()
		{

		}

		object current;
		/// <summary>
		/// Returns false once the last key equals indexMax, when the row query returns nothing, or
		/// on any exception. Example: keys 4 and 9 with indexMax 9 yield rows 4 and 9, then stop.
		/// </summary>
		public bool MoveNext()
		{
			if (index == indexMax)
				return false;

			try
			{
				string query = SqlHelper.BuildMaxPrimaryQuery(typeof(T), true);

				query += string.Format(" > {0}", index);

				if (!string.IsNullOrEmpty(collection.QueryCondition))
					query += " AND (" + collection.QueryCondition + ")";

				query += " LIMIT 1";

				var e = collection.Connection.Query<int>(query);

				index = e.First();

				string cmd = SqlHelper.BuildSelectQuery(typeof(T), false, true);

				cmd += string.Format(" = {0} LIMIT 1", index);

				var v = collection.Connection.Query<T>(cmd);

				if (v.Count() == 0)
					return false;

				current = v.First();

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void Reset()
		{
			index = 0;
		}

		public object Current => current;

		T IEnumerator<T>.Current => (T)Current;

	}
}
