using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Shared.Data
{
	/// <summary>
	/// Reads the table schema of model types and builds the SQL text for them. Identifiers are
	/// quoted; values go in as Dapper parameters named after the properties.
	/// A query built with where = true ends in "WHERE "key"" for the caller to complete
	/// (" = 5", " > 5 LIMIT 1"); given an item, it ends in "WHERE "key" = (the item's key)".
	/// </summary>
	public static class SqlHelper
	{
		private static readonly ConcurrentDictionary<Type, TableSchema> schemas = new ConcurrentDictionary<Type, TableSchema>();

		/// <summary>
		/// The schema of the type, built once and shared.
		/// </summary>
		public static TableSchema GetSchema(Type type)
		{
			return schemas.GetOrAdd(type, CreateSchema);
		}

		private static TableSchema CreateSchema(Type type)
		{
			TableSchema schema = new TableSchema
			{
				Table = (TableAttribute)type.GetCustomAttributes(typeof(TableAttribute), true).FirstOrDefault(),
			};

			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				ColumnAttribute column = (ColumnAttribute)property.GetCustomAttributes(typeof(ColumnAttribute), true).FirstOrDefault();

				if (column == null)
					continue;

				schema.Columns.Add(new ColumnSchema { Column = column, Property = property });
				schema.Indexes.AddRange(property.GetCustomAttributes(typeof(IndexAttribute), true).Cast<IndexAttribute>());
			}

			return schema;
		}

		public static ColumnSchema GetPrimaryKey(Type type)
		{
			return GetSchema(type).Columns.Find(n => n.Column.IsPrimaryKey);
		}

		/// <summary>
		/// CREATE TABLE, then a CREATE INDEX for each [Index].
		/// </summary>
		public static string BuildCreateTableQuery(Type type)
		{
			TableSchema schema = GetSchema(type);
			string table = schema.Table.Name;

			string columns = string.Join(", ", schema.Columns.Select(n =>
				Quote(n.Column.Name) + " " + SqlType(n.Column.DataType)
				+ (n.Column.IsPrimaryKey ? " PRIMARY KEY" : n.Column.CanBeNull ? "" : " NOT NULL")));

			string sql = "CREATE TABLE " + Quote(table) + " (" + columns + ");";

			foreach (IndexAttribute index in schema.Indexes)
			{
				sql += " CREATE INDEX " + Quote(table + "_" + index.ColumnName) + " ON " + Quote(table) + " (" + Quote(index.ColumnName) + ");";
			}

			return sql;
		}

		public static string BuildDropTableQuery(Type type)
		{
			return "DROP TABLE IF EXISTS " + Quote(GetSchema(type).Table.Name);
		}

		/// <summary>
		/// INSERT of the row. With skipPrimaryKey the key is left out and SQLite numbers the row;
		/// without it the item's key is kept, and a key of 0 (not yet set) gets the next number.
		/// </summary>
		public static string BuildInsertQuery(Type type, bool skipPrimaryKey)
		{
			TableSchema schema = GetSchema(type);
			var columns = schema.Columns.Where(n => !(skipPrimaryKey && n.Column.IsPrimaryKey)).ToList();

			return "INSERT INTO " + Quote(schema.Table.Name)
				+ " (" + string.Join(", ", columns.Select(n => Quote(n.Column.Name))) + ")"
				+ " VALUES (" + string.Join(", ", columns.Select(n => n.Column.IsPrimaryKey ? "NULLIF(@" + n.Property.Name + ", 0)" : "@" + n.Property.Name)) + ")";
		}

		/// <summary>
		/// UPDATE of every column; skipPrimaryKey leaves the key out of SET.
		/// </summary>
		public static string BuildUpdateQuery(Type type, bool skipPrimaryKey, bool where, object item)
		{
			TableSchema schema = GetSchema(type);
			var columns = schema.Columns.Where(n => !(skipPrimaryKey && n.Column.IsPrimaryKey));

			string sql = "UPDATE " + Quote(schema.Table.Name)
				+ " SET " + string.Join(", ", columns.Select(n => Quote(n.Column.Name) + " = @" + n.Property.Name));

			return sql + Where(type, where, item);
		}

		/// <summary>
		/// SELECT of the rows; allColumns selects * (every column the table has), else the schema's columns.
		/// </summary>
		public static string BuildSelectQuery(Type type, bool allColumns, bool where, object item = null)
		{
			TableSchema schema = GetSchema(type);

			string columns = allColumns ? "*" : string.Join(", ", schema.Columns.Select(n => Quote(n.Column.Name)));

			return "SELECT " + columns + " FROM " + Quote(schema.Table.Name) + Where(type, where, item);
		}

		public static string BuildDeleteQuery(Type type, bool where, object item)
		{
			return "DELETE FROM " + Quote(GetSchema(type).Table.Name) + Where(type, where, item);
		}

		/// <summary>
		/// The largest key; with next, "SELECT MIN(key) ... WHERE key" so that an appended
		/// " > n" gives the key that follows n.
		/// </summary>
		public static string BuildMaxPrimaryQuery(Type type, bool next = false)
		{
			string key = Quote(GetPrimaryKey(type).Column.Name);
			string table = Quote(GetSchema(type).Table.Name);

			if (next)
				return "SELECT MIN(" + key + ") FROM " + table + " WHERE " + key;

			return "SELECT MAX(" + key + ") FROM " + table;
		}

		private static string Where(Type type, bool where, object item)
		{
			if (!where && item == null)
				return "";

			ColumnSchema key = GetPrimaryKey(type);
			string sql = " WHERE " + Quote(key.Column.Name);

			if (item != null)
				sql += string.Format(CultureInfo.InvariantCulture, " = {0}", key.Property.GetValue(item));

			return sql;
		}

		private static string SqlType(Type type)
		{
			if (type == typeof(int) || type == typeof(long) || type == typeof(bool) || type.IsEnum)
				return "INTEGER";

			if (type == typeof(double) || type == typeof(float))
				return "REAL";

			if (type == typeof(byte[]))
				return "BLOB";

			return "TEXT";
		}

		private static string Quote(string name)
		{
			return "\"" + name + "\"";
		}
	}
}
