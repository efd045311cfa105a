/*
 * Priority runs against the number: Maximum is 1 and Minimum is 5, so an ascending sort puts the
 * highest priority first.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Libs
{
    /// <summary>
    /// Filter Priority
    /// </summary>
    [DataContract]
    public enum FilterPriority
    {
        [Description("Mínima")][EnumMember]Minimum = 5,
        [Description("Baixa")][EnumMember]Low = 4,
        [Description("Média")][EnumMember]Medium = 3,
        [Description("Alta")][EnumMember]High = 2,
        [Description("Máxima")][EnumMember]Maximum = 1
    }
}
