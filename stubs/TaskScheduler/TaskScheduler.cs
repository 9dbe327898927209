// Stand-in for Windows' Task Scheduler and its old .NET wrapper (namespace TaskScheduler), with only
// what CertBoat calls. A task is a plain text file, <LocalApplicationData>/Tasks/<name>.job, that
// holds one property a line and a line for each trigger; nothing runs it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace TaskScheduler
{
    [Flags]
    public enum TaskFlags
    {
        RunOnlyIfLoggedOn = 1,
        RunIfConnectedToInternet = 2,
        DontStartIfOnBatteries = 4
    }

    public class DailyTrigger
    {
        private readonly int hour, minutes;

        public DailyTrigger(int hour, int minutes)
        {
            this.hour = hour;
            this.minutes = minutes;
        }

        public override string ToString()
        {
            return string.Format("Trigger=Daily {0:00}:{1:00}", hour, minutes);
        }
    }

    public class Task
    {
        private readonly string path;

        internal Task(string path)
        {
            this.path = path;
            Triggers = new List<DailyTrigger>();
        }

        public string ApplicationName { get; set; }
        public string Comment { get; set; }
        public string Creator { get; set; }
        public TimeSpan MaxRunTime { get; set; }
        public ProcessPriorityClass Priority { get; set; }
        public List<DailyTrigger> Triggers { get; private set; }
        public TaskFlags Flags { get; set; }

        public void Save()
        {
            List<string> lines = new List<string>
            {
                "ApplicationName=" + ApplicationName,
                "Comment=" + Comment,
                "Creator=" + Creator,
                "MaxRunTime=" + MaxRunTime,
                "Priority=" + Priority,
                "Flags=" + Flags
            };
            foreach (DailyTrigger trigger in Triggers)
                lines.Add(trigger.ToString());

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Does nothing in this stub, while the real wrapper's Close releases the task's COM
        /// object; here only Save touches disk.
        /// </summary>
        public void Close()
        {
        }
    }

    public class ScheduledTasks : IDisposable
    {
        public Task CreateTask(string name)
        {
            if (File.Exists(PathOf(name)))
                throw new ArgumentException("The task exists: " + name, "name");
            return new Task(PathOf(name));
        }

        public Task OpenTask(string name)
        {
            return new Task(ExistingPathOf(name));
        }

        public void DeleteTask(string name)
        {
            File.Delete(ExistingPathOf(name));
        }

        /// <summary>
        /// Empty here, whereas the real ScheduledTasks releases its COM connection to the Task
        /// Scheduler service on Dispose.
        /// </summary>
        public void Dispose()
        {
        }

        private static string PathOf(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tasks", name + ".job");
        }

        private static string ExistingPathOf(string name)
        {
            if (!File.Exists(PathOf(name)))
                throw new ArgumentException("No such task: " + name, "name");
            return PathOf(name);
        }
    }
}
