/*
 * Holds a property name, Prop, and two values, valA and valB, typed object, so value types are
 * boxed.
 */
namespace Libs
{
    public class Variance
    {
        public string Prop { get; set; }
        public object valA { get; set; }
        public object valB { get; set; }
    }
}
