namespace Libs
{
    /// <summary>
    /// Shared interface to be called by Video Events
    /// </summary>
    public interface IEventQueue
    {
        /// <summary>
        /// Events queued here are handled later by the implementer.
        /// </summary>
        void AddEventToExtract(Event eventToExtract);
    }
}
