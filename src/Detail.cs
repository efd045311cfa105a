using System;

namespace Libs
{
    /// <summary>
    /// One line of an event: a sold item, a payment, a warning and so on.
    /// </summary>
    public class Detail
    {
        public DetailTypes detailType = DetailTypes.NullValue;
        public int seq;
        public string name;
        public string description;
        public DateTime when;
        public string supervisorName;
        public string supervisorCode;
    }
}
