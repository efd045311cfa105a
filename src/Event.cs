using System;
using System.Collections.Generic;

namespace Libs
{
    /// <summary>
    /// One terminal operation as POS builds it: its type, people, details and the filters that
    /// matched, handed to an IEventQueue when it ends.
    /// </summary>
    public class Event
    {
        public MacroEventTypes evtType = MacroEventTypes.NullValue;
        public int code = -1;
        public DateTime start;
        public int posId;
        public string customerName;
        public string customerCode;
        public string supervisorName;
        public string supervisorCode;
        public Person oper = new Person(PersonType.Operator);
        public List<Detail> detailLst = new List<Detail>();
        public List<ViewerFilterRestrictionsFacade> filterLst = new List<ViewerFilterRestrictionsFacade>();
        public int evalId = (int)FixedDatabaseIDs.NotClassifiedEvaluationId;
        public int timeBefore;
        public int timeAfter;

        /// <summary>
        /// Seconds of video wanted before and after the event.
        /// </summary>
        public void SetEventBorderTime(int timeBefore, int timeAfter)
        {
            this.timeBefore = timeBefore;
            this.timeAfter = timeAfter;
        }

        public bool IsEventStarted()
        {
            return evtType != MacroEventTypes.NullValue;
        }

        public bool IsTicketOrDocumentStarted()
        {
            return evtType == MacroEventTypes.TicketOrDocumentOperation;
        }
    }
}
