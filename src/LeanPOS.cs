/*
 * Carries the serializable subset of a point-of-sale record, which moves between processes through
 * DataContract serialization. POS derives from it, and POS.GetLeanPos builds one from live state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Libs
{
    /// <summary>
    /// Representa um Caixa replicado somente com o necessário
    /// para transferência entre NightWatch e Viewer
    /// </summary>
    [DataContract]
    public class LeanPOS
    {
        [DataMember]
        public int PosId { get; set; }
        [DataMember]
        public int PosNo { get; set; }
        [DataMember]
        public int StationId { get; set; }
        [DataMember]
        public bool IsOnline { get; set; }
        [DataMember]
        public int Channel { get; set; }
        [DataMember]
        public string ScreenText { get; set; }
        [DataMember]
        public bool IsLicensed { get; set; }
        [DataMember]
        public PosType PosType { get; set; }

        /// <summary>
        /// Matches on PosNo, not PosId, and returns the first dictionary key whose PosNo equals
        /// logicalId, or null when none does.
        /// </summary>
        public static LeanPOS GetLeanPosFromLogicalId(int logicalId, Dictionary<LeanPOS, List<Operation>> _opList)
        {
            return _opList.Where(x => x.Key.PosNo == logicalId).Select(x => x.Key).FirstOrDefault();
        }
    }
}
