/*
 * Two scheduled task kinds, each with a Portuguese Description label.
 */
using System.ComponentModel;

namespace Libs
{
    public enum ScheduledTaskType
    {
        [Description("Limpeza e Marcação")] SetPendingEvent = 0,
        [Description("Reinicialização Sistema")] RestartSystem = 1
    }
}
