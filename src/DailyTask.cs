/*
 * Schedules a task to run every day, starting at the date and time given to the constructor. Its
 * trigger reports "Diariamente" as the periodicity label that PrivateTask.Persist stores.
 */
using System;
using Microsoft.Win32.TaskScheduler;

namespace Libs
{
    public class DailyTask : PrivateTask
    {
        DateTime execTime;

        public DailyTask(string tp, string name, string desc, DateTime time) :
            base(tp, name, desc)
        {
            execTime = time;
        }

        public override Trigger GetTaskTrigger(out string authorInfo)
        {
            authorInfo = "Diariamente";
            // Create a new daily trigger
            DailyTrigger dt = new DailyTrigger(1);
            dt.StartBoundary = execTime;
            return dt;
        }
    }
}
