/*
 * A plain record of a task's type, last run time, last result and whether it was recreated.
 */
namespace Libs
{
    public class TaskState
    {
        public string taskType { get; set; }
        public System.DateTime lastRun { get; set; }
        public int lastResult { get; set; }
        public bool taskWasRecreated { get; set; }

        public TaskState() { }
    }
}
