using System;

namespace Shared.Data
{
	/// <summary>
	/// Names the table a model class is stored in. A derived class with its own attribute gets its own table.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
	public class TableAttribute : Attribute
	{
		public string Name { get; set; }
	}

	/// <summary>
	/// Marks a property as a column of its table.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ColumnAttribute : Attribute
	{
		public string Name { get; set; }

		/// <summary>
		/// The type the column is declared with: int gives INTEGER, string TEXT.
		/// </summary>
		public Type DataType { get; set; }

		/// <summary>
		/// Text length; SQLite does not limit text, so it is not written to the table.
		/// </summary>
		public int Length { get; set; }

		public bool IsPrimaryKey { get; set; }

		/// <summary>
		/// False makes the column NOT NULL; true by default, as in LINQ to SQL.
		/// </summary>
		public bool CanBeNull { get; set; } = true;
	}

	/// <summary>
	/// Asks for an index on the named column.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class IndexAttribute : Attribute
	{
		public IndexAttribute(string columnName)
		{
			ColumnName = columnName;
		}

		public string ColumnName { get; }
	}
}
