namespace Shared.Data
{
	/// <summary>
	/// What a collection reads from.
	/// </summary>
	public enum SourceType
	{
		Table,
		View,
	}
}
