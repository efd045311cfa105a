namespace Libs
{
    /// <summary>
    /// Pairs a decoded message with the terminal it belongs to. lastDetailId is -1 until a detail
    /// is recorded.
    /// </summary>
    public class NotificationObject
    {
       public int lastDetailId;
       public MessageData notifiedData;
       public POS notifiedPos;//whenever a clerk messagedata is notified, it will also notify the pos
        
        /// <summary>
       /// On creation, all fields are set to its _Empty_ state...
       /// </summary>
        public NotificationObject()
        {
            this.notifiedData = null;
            this.lastDetailId = -1;     
            this.notifiedPos = null;
        }
    }
}
