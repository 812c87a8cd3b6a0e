/*
 * Tests SQLiteCollection, whose rows live in a table of an SQLite file, mostly with
 * FileListByCreationDateModel rows. Each test uses its own database file, usually filled by
 * CreateWithRows, and reads rows back through Count, the indexer and enumeration. Some tests close
 * and reopen the file to show that rows were written. The tests cover keys given on Add and
 * AddRange, Commit of an edited row, removal, change events, QueryCondition filtering, reopening a
 * file, and the schema of the program's tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Dapper;
using FolderExplorer.Model;
using Shared.Data;
using Shared.Data.SQLite;
using Xunit;

namespace FolderExplorer.Tests
{
	public class SQLiteCollectionTests : IDisposable
	{
		/// <summary>
		/// Local kind plus 1234567 extra ticks, finer than whole seconds, so a round trip shows
		/// whether the full tick value and the kind survive storage.
		/// </summary>
		private static readonly DateTime Time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local).AddTicks(1234567);

		/// <summary>
		/// A new database file path for each test instance.
		/// </summary>
		private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

		public void Dispose()
		{
			// Releases pooled connections so none still holds the file when it is deleted.
			SQLiteConnection.ClearAllPools();
			File.Delete(file);
		}

		/// <summary>
		/// Three rows: IDs 1 to 3, FolderIDs 7, 8 and 7, with a null CreationTime in the second
		/// row.
		/// </summary>
		private SQLiteCollection<FileListByCreationDateModel> CreateWithRows()
		{
			var c = new SQLiteCollection<FileListByCreationDateModel>(file, true);
			c.CreateTable();
			c.AddRange(new[]
			{
				new FileListByCreationDateModel { ID = 1, FolderID = 7, CreationTime = Time, TotalFileSize = 100, FileCount = 1 },
				new FileListByCreationDateModel { ID = 2, FolderID = 8, CreationTime = null, TotalFileSize = 200, FileCount = 2 },
				new FileListByCreationDateModel { ID = 3, FolderID = 7, CreationTime = Time.AddDays(1), TotalFileSize = 300, FileCount = 3 },
			});
			return c;
		}

		/// <summary>
		/// The indexer gives an object here, so the row is cast.
		/// </summary>
		private static FileListByCreationDateModel Row(SQLiteCollection<FileListByCreationDateModel> c, int index)
		{
			return (FileListByCreationDateModel)c[index];
		}

		/// <summary>
		/// Reads through foreach, so the collection's own enumerator is what gets tested.
		/// </summary>
		private static List<T> Enumerate<T>(IEnumerable<T> c)
		{
			var list = new List<T>();
			foreach (T item in c)
				list.Add(item);
			return list;
		}

		[Fact]
		public void AddRange_RowsComeBackThroughCountIndexerAndEnumeration()
		{
			var c = CreateWithRows();

			Assert.Equal(3, c.Count);
			Assert.Equal(new long[] { 1, 2, 3 }, Enumerable.Range(0, 3).Select(i => Row(c, i).ID));

			var rows = Enumerate(c);
			Assert.Equal(new long[] { 1, 2, 3 }, rows.Select(n => n.ID));
			Assert.Equal(new long[] { 7, 8, 7 }, rows.Select(n => n.FolderID));
			Assert.Equal(new long[] { 200, 2 }, new[] { rows[1].TotalFileSize, rows[1].FileCount });
			// Ticks and Kind both come back as written, and the null date stays null.
			Assert.Equal(Time.Ticks, rows[0].CreationTime.Value.Ticks);
			Assert.Equal(DateTimeKind.Local, rows[0].CreationTime.Value.Kind);
			Assert.Null(rows[1].CreationTime);

			c.Dispose();
		}

		[Fact]
		public void Commit_WritesAChangedRow()
		{
			// Closed first, so the next collection reads the rows from the file.
			CreateWithRows().Dispose();

			var c = new SQLiteCollection<FileListByCreationDateModel>(file);
			var row = Row(c, 1);
			row.FolderID = 9;
			row.CreationTime = Time.AddHours(3);
			// Reopening shows that Commit wrote the edited row and left row 0's FolderID 7
			// untouched.
			c.Commit();
			c.Dispose();

			c = new SQLiteCollection<FileListByCreationDateModel>(file);
			row = Row(c, 1);
			Assert.Equal(new long[] { 2, 9 }, new[] { row.ID, row.FolderID });
			Assert.Equal(Time.AddHours(3), row.CreationTime);
			Assert.Equal(7, Row(c, 0).FolderID);
			c.Dispose();
		}

		[Fact]
		public void Add_GivesTheItemTheNextID()
		{
			var c = CreateWithRows();
			var row = new FileListByCreationDateModel { FolderID = 9 };

			// A row without an ID gets one more than the highest key: 3 rows, so 4.
			c.Add(row);

			Assert.Equal(4, row.ID);
			Assert.Equal(new long[] { 1, 2, 3, 4 }, Enumerate(c).Select(n => n.ID));

			// Through IList: the new row's position comes back, and Count has it.
			Assert.Equal(4, ((IList)c).Add(new FileListByCreationDateModel { ID = 5, FolderID = 9 }));
			Assert.Equal(5, c.Count);

			// A row outside the filter still gets the key it was stored under.
			c.QueryCondition = "FolderID = 7";
			// FolderID 9 falls outside "FolderID = 7", yet the row still gets 6, the key after 5.
			var hidden = new FileListByCreationDateModel { FolderID = 9 };
			c.Add(hidden);
			Assert.Equal(6, hidden.ID);
			c.Dispose();
		}

		[Fact]
		public void AddRange_ItemsWithoutKeysGetTheKeysTheyWereStoredUnder()
		{
			var c = new SQLiteCollection<FileListByCreationDateModel>(file, true);
			c.CreateTable();
			var rows = new[] { new FileListByCreationDateModel { FolderID = 7 }, new FileListByCreationDateModel { FolderID = 8 } };

			c.AddRange(rows);

			// Rows with no key set get 1 and 2 in the order given.
			Assert.Equal(new long[] { 1, 2 }, rows.Select(n => n.ID));
			Assert.Equal(8, Row(c, 1).FolderID);
			c.Dispose();
		}

		[Fact]
		public void ChangeEvents_ReportTheRemovedRowAndABatchAsReset()
		{
			var events = new List<NotifyCollectionChangedEventArgs>();
			var c = new SQLiteCollection<FileListByCreationDateModel>(file, true);
			c.CreateTable();
			c.CollectionChanged += (s, e) => events.Add(e);
			// AddRange raises a single Reset, not one Add per row; RemoveAt then raises Remove
			// with the removed row (ID 2) at index 1.
			c.AddRange(new[] { new FileListByCreationDateModel { ID = 1 }, new FileListByCreationDateModel { ID = 2 } });

			c.RemoveAt(1);

			Assert.Equal(NotifyCollectionChangedAction.Reset, events[0].Action);
			Assert.Equal(NotifyCollectionChangedAction.Remove, events[1].Action);
			Assert.Equal(2, ((FileListByCreationDateModel)events[1].OldItems[0]).ID);
			Assert.Equal(1, events[1].OldStartingIndex);
			c.Dispose();
		}

		[Fact]
		public void RemoveAndRemoveAt_DeleteRows()
		{
			var c = CreateWithRows();

			// Removing ID 1 shifts ID 2 to index 0, which RemoveAt(0) then deletes, leaving only
			// ID 3.
			Assert.True(c.Remove(Row(c, 0)));
			c.RemoveAt(0);

			Assert.Equal(1, c.Count);
			Assert.Equal(new long[] { 3 }, Enumerate(c).Select(n => n.ID));
			c.Dispose();
		}

		[Fact]
		public void QueryCondition_FiltersRows()
		{
			var c = CreateWithRows();

			// The filter applies to Count, the indexer and enumeration alike: rows 1 and 3 have
			// FolderID 7 and take indexes 0 and 1.
			c.QueryCondition = "FolderID = 7";

			Assert.Equal(2, c.Count);
			Assert.Equal(new long[] { 1, 3 }, new[] { Row(c, 0).ID, Row(c, 1).ID });
			Assert.Equal(new long[] { 1, 3 }, Enumerate(c).Select(n => n.ID));
			c.Dispose();
		}

		[Fact]
		public void ReadOnlyCollection_CanStillBeCopiedToAList()
		{
			var c = CreateWithRows();
			// The List constructor still copies the rows when the collection is read-only.
			c.IsReadOnly = true;

			Assert.Equal(new long[] { 1, 2, 3 }, new List<FileListByCreationDateModel>(c).Select(n => n.ID));
			c.Dispose();
		}

		[Fact]
		public void OpenDatabase_FileWithoutTheTable_ReturnsFalse()
		{
			var c = new SQLiteCollection<FileListByCreationDateModel>();

			// The fresh file has no table for this type.
			Assert.False(c.OpenDatabase(file));
			c.Dispose();
		}

		[Fact]
		public void OpenDatabase_AfterDisposeWhileAnotherTableKeepsTheFileOpen_OpensAgain()
		{
			var dates = CreateWithRows();
			// names opens the same file on its own connection, which stays open after dates is
			// disposed.
			var names = new SQLiteCollection<FileNameMapModel>(file, true);
			dates.Dispose();

			var again = new SQLiteCollection<FileListByCreationDateModel>();
			Assert.True(again.OpenDatabase(file));
			Assert.Equal(3, again.Count);
			again.Dispose();
			names.Dispose();
		}

		[Fact]
		public void ProgramTables_KeywordColumnAndInheritedColumnsAndIndexes()
		{
			var files = new SQLiteCollection<FileItemModel>(file, true);
			var errors = new SQLiteCollection<FileErrorItemModel>(file, true);
			var names = new SQLiteCollection<FileNameMapModel>(file, true);
			files.CreateTable();
			errors.CreateTable();
			names.CreateTable();
			// Index is also an SQL keyword; the 5 stored here must come back below.
			names.AddRange(new[] { new FileNameMapModel { ID = 1, Index = 5, OriginalName = "a.txt" } });

			// FileErrorList has FileList's columns plus its own, and FileList's indexes under its own names.
			var expected = SqlHelper.GetSchema(typeof(FileItemModel)).Columns.Select(n => n.Column.Name).Concat(new[] { "ErrorDescription" });
			Assert.Equal(expected.OrderBy(n => n), names.Connection.Query<string>("SELECT name FROM pragma_table_info('FileErrorList')").OrderBy(n => n));
			// The expected index count is FileItemModel's indexes plus one.
			Assert.Equal(
				SqlHelper.GetSchema(typeof(FileItemModel)).Indexes.Count + 1,
				names.Connection.Query<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'index' AND tbl_name = 'FileErrorList'").Single());
			Assert.Equal(5, Enumerate(names).Single().Index);

			names.Dispose();
			errors.Dispose();
			files.Dispose();
		}
	}
}
