/*
 * Checks that each task type builds the matching Task Scheduler trigger from the shared start time
 * At. It also checks that the label returned through the out parameter maps back to that task's
 * periodicity via GetPeriodicityType. Daily should repeat every 1 day and monthly on the given day
 * in all months. System start should give a logon trigger delayed by 5 minutes. The weekly theory
 * covers seven day names, and an unknown name makes GetTaskTrigger throw.
 */
using System;
using Libs;
using Microsoft.Win32.TaskScheduler;
using Xunit;

namespace Libs.Tests
{
    public class TaskTests
    {
        private static readonly DateTime At = new DateTime(2024, 6, 1, 3, 30, 0);

        [Fact]
        public void TriggersCarryTheirLabelsAndPeriodicity()
        {
            string label;

            // The label comes from GetTaskTrigger itself, so passing it to GetPeriodicityType
            // proves the label and periodicity agree.
            DailyTrigger daily = (DailyTrigger)new DailyTask("t", "n", "d", At).GetTaskTrigger(out label);
            Assert.Equal(PrivateTask.TaskPeriodicity.daily, PrivateTask.GetPeriodicityType(label));
            Assert.Equal(1, daily.DaysInterval);
            Assert.Equal(At, daily.StartBoundary);

            MonthlyTrigger monthly = (MonthlyTrigger)new MonthlyTask("t", "n", "d", At, 15).GetTaskTrigger(out label);
            Assert.Equal(PrivateTask.TaskPeriodicity.monthly, PrivateTask.GetPeriodicityType(label));
            Assert.Equal(new[] { 15 }, monthly.DaysOfMonth);
            Assert.Equal(MonthsOfTheYear.AllMonths, monthly.MonthsOfYear);

            LogonTrigger start = (LogonTrigger)new SystemStartTask("t", "n", "d").GetTaskTrigger(out label);
            Assert.Equal(PrivateTask.TaskPeriodicity.systemStart, PrivateTask.GetPeriodicityType(label));
            Assert.Equal(TimeSpan.FromMinutes(5), start.Delay);

            // A label that matches no periodicity throws ArgumentException rather than returning a
            // default.
            Assert.Throws<ArgumentException>(() => PrivateTask.GetPeriodicityType("Anualmente"));
        }

        [Theory]
        [InlineData("Segunda", DaysOfTheWeek.Monday)]
        [InlineData("Terça", DaysOfTheWeek.Tuesday)]
        [InlineData("Quarta", DaysOfTheWeek.Wednesday)]
        [InlineData("Quinta", DaysOfTheWeek.Thursday)]
        [InlineData("Sexta", DaysOfTheWeek.Friday)]
        [InlineData("Sábado", DaysOfTheWeek.Saturday)]
        [InlineData("Domingo", DaysOfTheWeek.Sunday)]
        public void WeeklyTriggerMapsEachDayName(string day, DaysOfTheWeek expected)
        {
            string label;
            WeeklyTrigger weekly = (WeeklyTrigger)new WeeklyTask("t", "n", "d", At, day).GetTaskTrigger(out label);

            Assert.Equal(expected, weekly.DaysOfWeek);
            Assert.Equal(PrivateTask.TaskPeriodicity.weekly, PrivateTask.GetPeriodicityType(label));
        }

        [Fact]
        public void WeeklyTriggerRefusesAnUnknownDay()
        {
            string label;
            // Assert.Throws<Exception> needs exactly Exception, not a subclass. An English day
            // name is refused, so only the names in the theory above are mapped.
            Assert.Throws<Exception>(() => new WeeklyTask("t", "n", "d", At, "Monday").GetTaskTrigger(out label));
        }
    }
}
