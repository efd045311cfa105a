/*
 * A bag of public fields with no logic: integer and flag settings, three strings and two interface
 * references. Unset fields keep C# defaults of 0, false and null, so a zero cannot be told apart
 * from a setting that was never filled.
 */
namespace Libs
{
    /// <summary>
    /// Per-POS processing settings loaded by RendanexDatabase.GetProcConfigs, plus the interfaces
    /// POS.FillInterfaces hands in.
    /// </summary>
    public class ProcCoreConfigs
    {
        public int movementWithoutTicketTimeout;
        public int skippedFrames;
        public int moveRange;
        public int handRadius;
        public int clearanceRadius;
        public int maxFramesToDiscardPoint;
        public int registryMovementTimeout;
        public int movementRegistryTimeout;
        public int registryMovementTimeoutWeightItems;
        public bool mustDrawLines;
        public bool mustDrawLocatedPoints;
        public bool mustDrawTracking;
        public bool shouldVerifyBeforePayments;
        public bool shouldVerifyBeforeClose;
        public string strGrabbingLine;
        public string strCountingLine;
        public string strAreaPolygon;
        public int maxTrackPointCount;
        public int minimumAlertInterval;
        public int detailInnerRadius;
        public int minimumDistance;
        public int detailOuterRadius;
        public int minPointQuality;
        public bool mustSaveImages;
        public ILogMethods logMethods;
        public IWarningManagement wMethods;
    }
}
