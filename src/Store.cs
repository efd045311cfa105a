/*
 * Holds a store's integer id and name as a data contract, so both members are serialized, and
 * shows the name as its text.
 */
using System;
using System.Runtime.Serialization;

namespace Libs
{
    [DataContract()]
    public class Store
    {
        [DataMember()]
        public int Id { get; private set; }
        [DataMember()]
        public String Name { get; private set; }

        public Store() { }
        public Store(int _id, String _name)
        {
            this.Id = _id;
            this.Name = _name;
        }

        public override string ToString()
        {
            // Returns null when the parameterless constructor was used and no name was set.
            return this.Name;
        }
    }
}
