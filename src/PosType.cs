/*
 * A serializable pair of a numeric id and a name, describing a kind of point of sale carried
 * inside LeanPOS.
 */
using System.Runtime.Serialization;

namespace Libs
{
    [DataContract]
    public class PosType
    {
        [DataMember]
        public int id;
        [DataMember]
        public string name;

        public PosType() { }

        public PosType(int _id, string _name)
        {
            id = _id;
            name = _name;
        }
    }
}
