using System;
using System.Data;
using System.Globalization;
using Dapper;

namespace Shared.Data
{
	// Dapper looks up its built-in type map before the handlers, so each handler takes its type out
	// of that map when it is created; otherwise Dapper writes the parameter itself and SetValue is
	// never called.

	/// <summary>
	/// Stores DateTime as round-trip text ("o"): exact to the tick, Kind kept.
	/// </summary>
	public class DateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
	{
		public DateTimeTypeHandler()
		{
			SqlMapper.RemoveTypeMap(typeof(DateTime));
		}

		public override void SetValue(IDbDataParameter parameter, DateTime value)
		{
			parameter.DbType = DbType.String;
			parameter.Value = value.ToString("o", CultureInfo.InvariantCulture);
		}

		public override DateTime Parse(object value)
		{
			return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}
	}

	/// <summary>
	/// Stores DateTimeOffset as round-trip text ("o"), offset kept.
	/// </summary>
	public class DateTimeOffsetTypeHandler : SqlMapper.TypeHandler<DateTimeOffset>
	{
		public DateTimeOffsetTypeHandler()
		{
			SqlMapper.RemoveTypeMap(typeof(DateTimeOffset));
		}

		public override void SetValue(IDbDataParameter parameter, DateTimeOffset value)
		{
			parameter.DbType = DbType.String;
			parameter.Value = value.ToString("o", CultureInfo.InvariantCulture);
		}

		public override DateTimeOffset Parse(object value)
		{
			return DateTimeOffset.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}
	}

	/// <summary>
	/// Stores Guid as text.
	/// </summary>
	public class GuidTypeHandler : SqlMapper.TypeHandler<Guid>
	{
		public GuidTypeHandler()
		{
			SqlMapper.RemoveTypeMap(typeof(Guid));
		}

		public override void SetValue(IDbDataParameter parameter, Guid value)
		{
			parameter.DbType = DbType.String;
			parameter.Value = value.ToString();
		}

		public override Guid Parse(object value)
		{
			return Guid.Parse((string)value);
		}
	}
}
