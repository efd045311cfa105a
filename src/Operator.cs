/*
 * Describes an operator as a data contract with identity, code, store, optional personal details
 * and an active flag. Three read-only properties turn the nullable gender, marital status and age
 * range into Portuguese display text. They carry no DataMember mark, so they are computed locally
 * and are not serialized.
 */
using System.Runtime.Serialization;
using System;

namespace Libs
{
    [DataContract]
    public class Operator
    {
        [DataMemberAttribute]
        public int id { get; set; }
        [DataMemberAttribute]
        public string name { get; set; }
        /// <summary>
        /// A public field rather than a property, yet still serialized with the others because it
        /// is marked as a data member.
        /// </summary>
        [DataMemberAttribute]
        public Store store;
        [DataMemberAttribute]
        public string code { get; set; }
        [DataMemberAttribute]
        public Gender? gender { get; set; }
        /// <summary>
        /// Null gives an empty string; a non-null value outside the three handled members throws,
        /// so adding a Gender member needs a branch here.
        /// </summary>
        public string genderFriendlyName
        {
            get
            {
                if (gender != null)
                {
                    if (gender == Gender.Male)
                        return "Masculino";
                    if (gender == Gender.Female)
                        return "Feminino";
                    if (gender == Gender.Other)
                        return "Outro";

                    throw new Exception("Gender Enum not found");
                }
                return string.Empty;
            }
        }
        [DataMemberAttribute]
        public JobPosition position { get; set; }
        [DataMemberAttribute]
        public MaritalStatus? maritalStatus { get; set; }
        /// <summary>
        /// Unlike genderFriendlyName, an unhandled non-null status falls through to an empty string
        /// instead of throwing.
        /// </summary>
        public string maritalStatusFriendlyName
        {
            get
            {
                if (maritalStatus != null)
                {
                    if (maritalStatus == MaritalStatus.Single)
                        return "Solteiro";
                    if (maritalStatus == MaritalStatus.Married)
                        return "Casado";
                    if (maritalStatus == MaritalStatus.Separated)
                        return "Separado";
                    if (maritalStatus == MaritalStatus.Divorced)
                        return "Divorciado";
                    if (maritalStatus == MaritalStatus.Widower)
                        return "Viúvo";
                }
                return string.Empty;
            }
        }
        [DataMemberAttribute]
        public AgeRange? ageRange { get; set; }
        /// <summary>
        /// Same rule as the marital status: null or an unmatched member gives an empty string, so a
        /// new AgeRange member shows as blank until a branch is added here.
        /// </summary>
        public string ageRangeFriendlyName
        {
            get
            {
                if (ageRange != null)
                {
                    if (ageRange == AgeRange.Age16to24)
                        return "16 a 24";
                    if (ageRange == AgeRange.Age25to30)
                        return "25 a 30";
                    if (ageRange == AgeRange.Age31to40)
                        return "31 a 40";
                    if (ageRange == AgeRange.Age41to50)
                        return "41 a 50";
                    if (ageRange == AgeRange.Age50up)
                        return "Acima de 50";
                }
                return string.Empty;
            }
        }
        [DataMemberAttribute]
        public int? childrenNumber { get; set; }
        [DataMemberAttribute]
        public DateTime? startDate { get; set; }
        [DataMemberAttribute]
        public DateTime? admissionDate { get; set; }
        [DataMemberAttribute]
        public bool active { get; set; }

        public Operator() { }

        /// <summary>
        /// Only id, name and active are required; every other detail defaults to null, so new
        /// Operator(1, n, true) leaves the store and position null and all three display names
        /// empty.
        /// </summary>
        public Operator(int _id, string _fullname, bool _active, string _code = null, Gender? _gender = null, JobPosition _position = null, MaritalStatus? _maritStatus = null, AgeRange? _ageRange = null, int? _childrenNumber = null, DateTime? _startDate = null, DateTime? _admDate = null, Store _store = null)
        {
            id = _id;
            name = _fullname;
            code = _code;
            gender = _gender;
            position = _position;
            maritalStatus = _maritStatus;
            ageRange = _ageRange;
            childrenNumber = _childrenNumber;
            startDate = _startDate;
            admissionDate = _admDate;
            active = _active;
            store = _store;
        }
    }
}
