/*
 * Base for jobs registered with the Windows Task Scheduler through the TaskScheduler library.
 * Subclasses supply the trigger and a periodicity label, and Persist registers an action that runs
 * an executable with a parameters file under Name. The label is stored as the task's Author and
 * TypeName as its Documentation, and GetPeriodicityType turns such a label back into
 * TaskPeriodicity. StartTask runs a registered task by name.
 */
using System;
using System.IO;
using Microsoft.Win32.TaskScheduler;

namespace Libs
{
    public abstract class PrivateTask
    {
        public enum TaskPeriodicity
        {
            daily = 1,
            weekly = 2,
            monthly = 3,
            systemStart = 4
        };

        public abstract Trigger GetTaskTrigger(out string authorInfo);

        public string TypeName { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Exec { get; set; }

        public string ParametersFilePath { get; set; }

        public PrivateTask(string tp, string name, string desc)
        {
            TypeName = tp;
            Name = name;
            Description = desc;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match on the labels the subclasses return from
        /// GetTaskTrigger; any other text, including different accents or spacing, throws.
        /// </summary>
        public static TaskPeriodicity GetPeriodicityType(string periodicity)
        {
            switch (periodicity)
            {
                case "Diariamente":
                    return TaskPeriodicity.daily;

                case "Semanalmente":
                    return TaskPeriodicity.weekly;

                case "Mensalmente":
                    return TaskPeriodicity.monthly;

                case "Ao iniciar o computador":
                    return TaskPeriodicity.systemStart;
                default:
                    throw new ArgumentException(string.Format("Cannot parse String name: [{0}]", periodicity));

            }
        }

        public virtual void StartTask(string taskName)
        {
            using (TaskService ts = new TaskService())
            {
                // The true argument makes the lookup search all folders; a name that is not found
                // is ignored without error.
                Task ti = ts.FindTask(taskName, true);
                if (ti != null)
                {
                    ti.Run();
                }
            }
        }

        /// <summary>
        /// Exec and ParametersFilePath are stored on the instance before registration. A null
        /// trigger registers a task with no trigger, and a blank workingDir falls back to the
        /// process's current directory.
        /// </summary>
        public virtual void Persist(string inExec, string inParams, string workingDir = null)
        {
            Exec = inExec;
            ParametersFilePath = inParams;
            using (TaskService ts = new TaskService())
            {
                string descr;
                Trigger tr = GetTaskTrigger(out descr);
                TaskDefinition td = ts.NewTask();
                td.RegistrationInfo.Description = Description;
                if (tr != null)
                {
                    td.Triggers.Add(tr);
                }
                if (string.IsNullOrWhiteSpace(workingDir))
                {
                    workingDir = Directory.GetCurrentDirectory();
                }
                td.Actions.Add(new ExecAction(Exec, ParametersFilePath, workingDir));
                td.Principal.Id = "Rendanex";
                td.RegistrationInfo.Author = descr;
                td.RegistrationInfo.Documentation = TypeName;
                ts.RootFolder.RegisterTaskDefinition(Name, td);
            }
        }
    }
}
