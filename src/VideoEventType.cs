namespace Libs
{
    /// <summary>
    /// Tipo de evento de vídeo
    /// </summary>
	public enum VideoEventType
	{
        /// <summary>
        /// NullValue is -1, so 0 is a real event type, not an empty value.
        /// </summary>
        NullValue = -1,
		TicketOrOperation = 0,
		DVREvent = 1
	};
}
