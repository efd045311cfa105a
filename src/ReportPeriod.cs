namespace Libs
{
	/// <summary>
	/// Report period
	/// </summary>
	public enum ReportPeriod
	{
		/// <summary>
		/// Period values start at 0 with Daily as default.
		/// </summary>
		Daily = 0,
		Weekly = 1,
		Monthly = 2
	}
}
