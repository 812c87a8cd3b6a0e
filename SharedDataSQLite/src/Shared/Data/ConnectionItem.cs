using System.Collections.Generic;
using System.Data.SQLite;

namespace Shared.Data
{
	/// <summary>
	/// One open database file, shared by every collection opened on it.
	/// </summary>
	public class ConnectionItem
	{
		public static List<ConnectionItem> ConnectionList { get; } = new List<ConnectionItem>();

		public string FileName { get; set; }

		public SQLiteConnection Connection { get; set; }

		/// <summary>
		/// Schemas of the collections opened on this connection.
		/// </summary>
		public List<TableSchema> Schemas { get; } = new List<TableSchema>();

		/// <summary>
		/// Number of collections using the connection (changed with Interlocked).
		/// </summary>
		public int Count;
	}
}
