/*
 * Carries a license's expiration date and type as data-contract fields; the empty constructor
 * leaves the date at DateTime.MinValue.
 */
using System.Runtime.Serialization;
using System;

namespace Libs
{
    [DataContract]
    public class LicenseInformation
    {
        [DataMemberAttribute]
        public DateTime expirationDate;
        [DataMemberAttribute]
        public LicenseType licType;

        public LicenseInformation() { }
    }
}
