/*
 * An id and code pair that callers can only read; the parameterless constructor leaves both at
 * their defaults.
 */
namespace Libs
{
    public class Station
    {
        public int id { get; private set; }
        public string code { get; private set; }

        public Station(){ }
        public Station(int _id, string _code)
        {
            id = _id;
            code = _code;
        }
    }
}
