/*
 * Sort direction values; None, the zero value, is the default.
 */
namespace MyTwits
{
	public enum SortOrder
	{
		None = 0,
		Ascending = 1,
		Descending = 2,
	}
}
