namespace Libs
{
	/// <summary>
	/// Filter types
	/// </summary>
	public enum FilterType
	{
		RegularFilter = 0,
		RealTimeFilter = 1,
		/// <summary>
		/// AllFilters takes the implicit value 2.
		/// </summary>
		AllFilters
	}
}
