using System.Collections.Generic;
using System.Reflection;

namespace Shared.Data
{
	/// <summary>
	/// The table of a model type: its TableAttribute, its [Column] properties (inherited ones
	/// included) and the indexes asked for with [Index].
	/// </summary>
	public class TableSchema
	{
		public TableAttribute Table { get; set; }

		public List<ColumnSchema> Columns { get; } = new List<ColumnSchema>();

		public List<IndexAttribute> Indexes { get; } = new List<IndexAttribute>();
	}

	public class ColumnSchema
	{
		public ColumnAttribute Column { get; set; }

		public PropertyInfo Property { get; set; }
	}
}
