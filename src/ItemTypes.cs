namespace Libs
{
	/// <summary>
	/// How an item was sold
	/// </summary>
	public enum ItemTypes
	{
		/// <summary>
		/// Later members take 1, 2 and 3 implicitly.
		/// </summary>
		Unitary = 0,
		Multiplicity,
		NonStandard,
		CloseTicket
	}
}
