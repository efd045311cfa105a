/*
 * Gives three enum types an IsOneOf check that is true when the value equals any of the arguments,
 * found by a linear search with Enumerable.Contains; with no arguments it returns false.
 */
using System.Linq;

namespace Libs
{
    public static class MacroEventTypesExtensions
    {
        public static bool IsOneOf(this MacroEventTypes item, params MacroEventTypes[] items)
        {
            return items.Contains(item);
        }
    }
    public static class GCMsgTypeExtensions
    {

        public static bool IsOneOf(this GCMsgType item, params GCMsgType[] items)
        {
            return items.Contains(item);
        }

    }
    public static class DetailTypesExtensions
    {

        public static bool IsOneOf(this DetailTypes item, params DetailTypes[] items)
        {
            return items.Contains(item);
        }
    }
}
