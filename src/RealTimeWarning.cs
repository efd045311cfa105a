/*
 * Bundles a position number with filter restrictions and an event id; the constructor's dtId
 * parameter is stored in evtId and defaults to -1.
 */
namespace Libs
{
    public class RealTimeWarning
    {
        public int posNo;
        public FilterRestrictions flt;
        public int evtId;

        public RealTimeWarning(int posNo, FilterRestrictions flt, int dtId = -1)
        {
            this.posNo = posNo;
            this.flt = flt;
            this.evtId = dtId;
        }
    }
}
