/*
 * Schedules a task on one day of the month in all twelve months, starting at the given time and
 * labelled "Mensalmente".
 */
using System;
using Microsoft.Win32.TaskScheduler;

namespace Libs
{
    public class MonthlyTask : PrivateTask
    {
        DateTime execTime;
        int dayOfMonth;

        public MonthlyTask(string tp, string name, string desc, DateTime time,
            int Day) :
            base(tp, name, desc)
        {
            execTime = time;
            dayOfMonth = Day;
        }

        public override Trigger GetTaskTrigger(out string authorInfo)
        {
            authorInfo = "Mensalmente";
            // Interval 1 with AllMonths covers every month; DaysOfMonth holds only the single day
            // passed to the constructor, taken as given.
            MonthlyTrigger dt = new MonthlyTrigger(1, MonthsOfTheYear.AllMonths);
            dt.DaysOfMonth = new int[] { dayOfMonth };
            dt.StartBoundary = execTime;
            return dt;
        }
    }
}
