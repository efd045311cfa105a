/*
 * Holds one detail record as public mutable fields, set by a single constructor; nothing here
 * checks or changes the values.
 */
using System;

namespace Libs
{
    public class DetailData
    {
        public int eventId;
        public int detailType;
        public DateTime when;
        public int? seq;
        /// <summary>
        /// Defaults to an empty string rather than null, as do name and desc.
        /// </summary>
        public string productId;
        public string name;
        public float? quant;
        public float? value;
        public string desc;
        public int? extraId;
        public int? superId;
        public bool? isUnit;
        public bool? isScanned;
        public bool? mustIgnore;

        /// <summary>
        /// Positional order differs from field order: desc comes before quant and value, and
        /// superId before extraId, so positional callers must follow this list or use named
        /// arguments.
        /// </summary>
        public DetailData(int _eventId, int _detailType, DateTime _when, int? _seq = null, string _productId = "", string _name = "", string _desc = "", float? _quant = null, float? _value = null,
            int? _superId = null, int? _extraId = null, bool? _isUnit = null, bool? _isScanned = null, bool? _mustIgnore = null)
        {
            eventId = _eventId;
            detailType = _detailType;
            when = _when;
            seq = _seq;
            productId = _productId;
            name = _name;
            quant = _quant;
            value = _value;
            desc = _desc;
            extraId = _extraId;
            superId = _superId;
            isUnit = _isUnit;
            isScanned = _isScanned;
            mustIgnore = _mustIgnore;
        }
    }
}
