/*
 * Holds a product's name, code and containment flag as a serializable data contract; one
 * constructor requires a non-blank name or code.
 */
using System;
using System.Runtime.Serialization;

namespace Libs {
    [DataContract]
    public class ProductInfo {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public Boolean IsContained { get; set; }

        /// <summary>
        /// Skips the name/code check, so both may stay null.
        /// </summary>
        public ProductInfo() { }

        public ProductInfo(Boolean isContained, string name = "", string code = "") { 
            // Throws only when both are blank; whitespace-only counts as blank, so name "" with
            // code "A1" passes.
            if (string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(code)) {
                throw new ArgumentException("Can't have name and code empty on ProductInfo object.");
            }

            Name = name;
            Code = code;
            IsContained = isContained;
        }
    }
}
