/*
 * A job position's id and name, both public fields marked for data-contract serialization; the
 * constructor copies them without checks.
 */
using System.Runtime.Serialization;

namespace Libs
{
    [DataContract]
    public class JobPosition
    {
        [DataMemberAttribute]
        public int id;
        [DataMemberAttribute]
        public string name;

        public JobPosition(int _id, string _name)
        {
            id = _id;
            name = _name;
        }
    }
}
