/*
 * Extends the base restrictions with lists of evaluation and filter ids, a query period and a
 * ticket code. The period and ticket code setters raise property-change notifications for bound
 * views, and ConvertToFilter copies the restrictions into a named FilterRestrictions.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Libs
{
    public class QueryRestrictions : BaseRestrictions, INotifyPropertyChanged
    {
        private Period _queryPeriod;
        private string ticketCode;

        /// <summary>
        /// Neither constructor assigns EvaluationList or FilterList, so both stay null until set.
        /// </summary>
        public List<int> EvaluationList { get; set; }
        public List<int> FilterList { get; set; }
        public Period QueryPeriod { 
            get
            {
                return _queryPeriod;
            }
            set
            {
                _queryPeriod = value;
                OnPropertyChanged("QueryPeriod");
            }
        }
        public string TicketCode
        {
            get
            {
                return ticketCode;
            }
            set
            {
                ticketCode = value;
                OnPropertyChanged("TicketCode");
            }
        }

        public QueryRestrictions()
            :base()
        {
            // ticketCode is written to the field, so no TicketCode notification is raised, while
            // QueryPeriod goes through its setter and raises one.
            ticketCode = string.Empty;
            QueryPeriod = new Period();
        }

        public QueryRestrictions(BaseRestrictions bres)
            :base(bres)
        {
            ticketCode = string.Empty;
            QueryPeriod = new Period();
        }

        /// <summary>
        /// This is a facilitation method for converting a query restriction to a filter config.
        /// </summary>
        public FilterRestrictions ConvertToFilter(string filterName, System.DateTime filterStart, FilterType fType, int priority)
        {
            // priority is cast straight to FilterPriority, so an int with no named member still
            // passes through unchanged.
            return new FilterRestrictions(this)
            {
                Name = filterName,
                Since = filterStart,
                FilterType = fType,
                priority = (FilterPriority)priority,
            };
        }
    }
}
