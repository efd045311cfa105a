namespace Libs
{
	/// <summary>
	/// Report Type
	/// </summary>
	public enum ReportClass
	{
		/// <summary>
		/// Evaluation here is 2, while ReportType.Evaluation is 7.
		/// </summary>
		Statistical = 0,
		Filter = 1,
		Evaluation = 2
	}
}
