/*
 * A data-contract record of one operation: its text, an optional id, quantity and value, a
 * position number and name, a product id and an alert flag.
 */
using System.Runtime.Serialization;
using System;

namespace Libs
{
    [DataContract]
    public class Operation
    {
        [DataMemberAttribute]
        public int? id { get; set; }

        [DataMemberAttribute]
        public string text { get; set; }

        [DataMemberAttribute]
        public float? qt { get; set; }

        [DataMemberAttribute]
        public float? value { get; set; }

        [DataMemberAttribute]
        public DateTime when { get; set; }

        [DataMemberAttribute]
        public string productId { get; set; }

        [DataMemberAttribute]
        public int posId { get; set; }

        [DataMemberAttribute]
        public int posNo { get; set; }

        [DataMemberAttribute]
        public string posName { get; set; }

        [DataMemberAttribute]
        public bool isAlert { get; set; }

        public Operation() { }

        /// <summary>
        /// The when field is taken from DateTime.Now, local time at construction, rather than
        /// passed in. posId is not assigned here and keeps 0 unless set later. Note the parameter
        /// order: _value comes before _qt.
        /// </summary>
        public Operation(int _posNo, string _posName, int? _id, string _text, float? _value, float? _qt, string _productId = null, bool _isAlert = false)
        {
            id = _id;
            text = _text;
            value = _value;
            qt = _qt;
            when = DateTime.Now;
            productId = _productId;
            isAlert = _isAlert;
            posNo = _posNo;
            posName = _posName;
        }
    }
}
