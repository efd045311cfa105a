/*
 * Extends BaseRestrictions with a filter's ID, central ID, priority and five data-contract
 * properties. Each property setter stores its value and then calls OnPropertyChanged with the
 * property's own name. filterId, centralId and priority are plain fields and raise no
 * notification. SetManagement sets the management values in one call.
 */
using System;
using System.Runtime.Serialization;

namespace Libs
{
    /// <summary>
    /// A filter: the restrictions of BaseRestrictions plus its identity and management settings.
    /// </summary>
    [DataContract]
    public class FilterRestrictions : BaseRestrictions
    {
        [DataMember]
        public int filterId;
        [DataMember]
        public int centralId;
        /// <summary>
        /// Starts at the lowest priority: FilterPriority has no 0 member, and the value must
        /// serialize inside ViewerFilterRestrictionsFacade.
        /// </summary>
        [DataMember]
        public FilterPriority priority = FilterPriority.Minimum;

        private string _name;
        [DataMember]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // The value is stored before the notification, so a handler that reads Name sees
                // the new value. The notification fires even when the value did not change.
                this.OnPropertyChanged("Name");
            }
        }

        private DateTime _since;
        [DataMember]
        public DateTime Since
        {
            get
            {
                return _since;
            }
            set
            {
                _since = value;
                this.OnPropertyChanged("Since");
            }
        }

        private FilterType _filterType;
        [DataMember]
        public FilterType FilterType
        {
            get
            {
                return _filterType;
            }
            set
            {
                _filterType = value;
                this.OnPropertyChanged("FilterType");
            }
        }

        private bool _isActive;
        [DataMember]
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;
                this.OnPropertyChanged("IsActive");
            }
        }

        private bool _possibleItemWithoutOpenedTicket;
        [DataMember]
        public bool PossibleItemWithoutOpenedTicket
        {
            get
            {
                return _possibleItemWithoutOpenedTicket;
            }
            set
            {
                _possibleItemWithoutOpenedTicket = value;
                this.OnPropertyChanged("PossibleItemWithoutOpenedTicket");
            }
        }

        public FilterRestrictions()
            : base()
        {
        }

        /// <summary>
        /// Only the inherited restrictions come from bres. Name, dates, flags and the IDs keep
        /// their defaults, and priority stays Minimum.
        /// </summary>
        public FilterRestrictions(BaseRestrictions bres)
            : base(bres)
        {
        }

        /// <summary>
        /// The values go through the properties, so constructing the filter raises three change
        /// notifications.
        /// </summary>
        public FilterRestrictions(string name, bool isActive, DateTime since)
            : base()
        {
            Name = name;
            IsActive = isActive;
            Since = since;
        }

        public void SetManagement(FilterType fType, bool possibleItemWithoutOpenedTicket, bool possibleItemNotRegistered, FilterPriority priority)
        {
            FilterType = fType;
            PossibleItemWithoutOpenedTicket = possibleItemWithoutOpenedTicket;
            PossibleItemNotRegistered = possibleItemNotRegistered;
            // priority is a field, so unlike the values set above it raises no change
            // notification.
            this.priority = priority;
        }
    }
}
