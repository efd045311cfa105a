/*
 * A task whose trigger fires five minutes after a user logon, labelled "Ao iniciar o computador"
 * so that GetPeriodicityType maps it to systemStart.
 */
using System;
using Microsoft.Win32.TaskScheduler;

namespace Libs
{
    public class SystemStartTask : PrivateTask
    {
        public SystemStartTask(string tp, string name, string desc) :
            base(tp,name,desc)
        {
        }
        #region implemented abstract members of PrivateTask

        public override Trigger GetTaskTrigger(out string authorInfo)
        {
            authorInfo = "Ao iniciar o computador";
            return new LogonTrigger() { Delay = new TimeSpan(0, 5, 0) };
        }

        #endregion
    }
}
