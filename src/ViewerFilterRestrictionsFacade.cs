/*
 * Exposes a wrapped FilterRestrictions object as flat data-contract properties that forward to it;
 * OccurDate is the exception and is stored on the facade itself.
 */
using System;
using System.Runtime.Serialization;

namespace Libs
{
	[DataContract]
	public class ViewerFilterRestrictionsFacade
	{
		[DataMember]
		public int FilterId
		{
			get
			{
				return this.fRestr.filterId;
			}
			// The null check lets deserialisation assign properties, because
			// DataContractSerializer does not run constructors and fRestr can still be null at
			// that point.
			set
			{
				if (this.fRestr == null)
				{
					this.fRestr = new FilterRestrictions();
				}
				this.fRestr.filterId = value;
			}
		}

		[DataMember]
		public string FilterName
		{
			get
			{
				return this.fRestr.Name;
			}
			set
			{
				if (this.fRestr == null)
				{
					this.fRestr = new FilterRestrictions();
				}
				this.fRestr.Name = value;
			}
		}

		[DataMember]
		public FilterType FilterType
		{
			get
			{
				return this.fRestr.FilterType;
			}
			set
			{
				if (this.fRestr == null)
				{
					this.fRestr = new FilterRestrictions();
				}
				this.fRestr.FilterType = value;
			}
		}

		[DataMember]
		public FilterPriority Priority
		{
			get
			{
				return this.fRestr.priority;
			}
			set
			{
				if (this.fRestr == null)
				{
					this.fRestr = new FilterRestrictions();
				}
				this.fRestr.priority = value;
			}
		}

		[DataMember]
		public DateTime OccurDate { get; set; }

		[DataMember]
		public int CentralId
		{
			get
			{
				return this.fRestr.centralId;
			}
			set
			{
				if (this.fRestr == null)
				{
					this.fRestr = new FilterRestrictions();
				}
				this.fRestr.centralId = value;
			}
		}

		public ViewerFilterRestrictionsFacade()
		{
			this.fRestr = new FilterRestrictions();
		}

		/// <summary>
		/// Copies only the id, name and type into a new wrapped object, so priority and central id
		/// keep their defaults, and later changes to the facade do not reach flt.
		/// </summary>
		public ViewerFilterRestrictionsFacade(FilterRestrictions flt)
		{
			this.fRestr = new FilterRestrictions();
			this.FilterId = flt.filterId;
			this.FilterName = flt.Name;
			this.FilterType = flt.FilterType;
		}

		[DataMember]
		private FilterRestrictions fRestr;
	}
}
