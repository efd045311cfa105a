/*
 * Schedules a task once a week, on one day named in Portuguese, starting at the given time and
 * labelled "Semanalmente". The constructor keeps the day name as text and only GetTaskTrigger
 * parses it, so an unknown name surfaces when the task is persisted, not when it is built.
 */
using System;
using Microsoft.Win32.TaskScheduler;

namespace Libs
{
    public class WeeklyTask : PrivateTask
    {
        DateTime execTime;
        string dayOfWeek;

        public WeeklyTask(string tp, string name, string desc, DateTime time,
            string day):
            base(tp,name,desc)
        {
            execTime = time;
            dayOfWeek = day;
        }

        public override Trigger GetTaskTrigger(out string authorInfo)
        {
            authorInfo = "Semanalmente";
            // Create a new weekly trigger

            WeeklyTrigger dt = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);
            // This switch always overwrites the Sunday passed to the constructor. Names must match
            // exactly, accents and capitals included, so "Terca" or "segunda" throw.
            switch (dayOfWeek)
            {
                case "Segunda":
                    dt.DaysOfWeek = DaysOfTheWeek.Monday;
                    break;
                case "Terça":
                    dt.DaysOfWeek = DaysOfTheWeek.Tuesday;
                    break;
                case "Quarta":
                    dt.DaysOfWeek = DaysOfTheWeek.Wednesday;
                    break;
                case "Quinta":
                    dt.DaysOfWeek = DaysOfTheWeek.Thursday;
                    break;
                case "Sexta":
                    dt.DaysOfWeek = DaysOfTheWeek.Friday;
                    break;
                case "Sábado":
                    dt.DaysOfWeek = DaysOfTheWeek.Saturday;
                    break;
                case "Domingo":
                    dt.DaysOfWeek = DaysOfTheWeek.Sunday;
                    break;
                default:
                    throw new Exception("Cannot Parse DayOfWeek");
            }
            dt.StartBoundary = execTime;
            return dt;
        }
    }
}
