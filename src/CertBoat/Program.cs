/*
 * Command-line tool that refreshes certificate trust lists and manages a scheduled task that
 * reruns it. Main parses switches, then runs task removal, task creation and the update in that
 * fixed order. It exits 0 if every chosen step succeeded, 1 if any failed and 2 on an unknown
 * switch. For each configured cabinet URI, an update downloads the cabinet to a temp file,
 * extracts its single file to another temp file, passes it to NativeMethods.AddCTLToStore, and
 * deletes both temp files.
 */
using System;
using System.Linq;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using System.Net;
using System.IO;
using Melvavik.CertBoat.Properties;
using System.Reflection;
using TaskScheduler;
using System.Diagnostics;

namespace Melvavik.CertBoat
{
    /// <summary>
    /// Thrown by ExtractSingleFileCabinet when a cabinet does not hold exactly one file;
    /// Update(Uri) catches it with all other exceptions and reports an extraction failure.
    /// </summary>
    public class ExtractException : Exception
    {
        public ExtractException() : base() { }
        public ExtractException(string message) : base(message) { }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            bool printHelp = false, printVersion = false, update = false, createScheduledTask = false, removeScheduledTask = false;
            // Leading dashes and slashes are trimmed and case is ignored, so -Update, --update and
            // /UPDATE all match; the first unrecognised switch prints usage and exits with 2
            // before any action runs.
            foreach (string arg in args) switch (arg.TrimStart('-', '/').ToLowerInvariant())
                {
                    case "?":
                    case "help":
                        printHelp = true;
                        break;

                    case "version":
                        printVersion = true;
                        break;

                    case "update":
                        update = true;
                        break;

                    case "createscheduledtask":
                    case "create-scheduled-task":
                        createScheduledTask = true;
                        break;

                    case "removescheduledtask":
                    case "remove-scheduled-task":
                        removeScheduledTask = true;
                        break;

                    default:
                        Console.WriteLine(string.Format(Strings.UnknownArgument, arg));
                        PrintUsage();
                        return 2;
                }

            // Help wins over version, and either one returns before any action, even if action
            // switches were also given.
            if (printHelp)
            {
                PrintUsage();
                return 0;
            }
            else if (printVersion)
            {
                Console.WriteLine(Assembly.GetExecutingAssembly().GetName().Version);
                return 0;
            }

            // With no action switch, including an empty command line, an update is the default.
            if (!update && !createScheduledTask && !removeScheduledTask)
                update = true;

            bool result = true;
            // The &= operator always evaluates its right side, so a later step still runs after an
            // earlier one fails; removal precedes creation, so passing both deletes the task and
            // then creates it afresh.
            if (removeScheduledTask)
                result &= RemoveScheduledTask();

            if (createScheduledTask)
                result &= CreateScheduledTask();

            if (update)
                result &= Update();

            return result ? 0 : 1;
        }

        private static void PrintUsage()
        {
            Console.WriteLine(string.Format(Strings.Help, Environment.GetCommandLineArgs()[0]));
        }

        /// <summary>
        /// Results are ORed, so this returns true when at least one URI was applied; an empty list,
        /// or one where every URI fails, yields false and Main exits with 1. Malformed URIs are
        /// reported and skipped.
        /// </summary>
        private static bool Update()
        {
            if (Settings.Default.CabinetUris.Count < 1)
                Console.WriteLine(Strings.NoCabinetUris);

            bool result = false;
            foreach (string rawUri in Settings.Default.CabinetUris)
            {
                Uri uri;

                try
                {
                    uri = new Uri(rawUri);
                }
                catch (UriFormatException e)
                {
                    Console.WriteLine(string.Format(Strings.InvalidUri, e.ToString()));
                    continue;
                }

                result |= Update(uri);
            }

            return result;
        }

        private static bool Update(Uri uri)
        {
            string cab;
            try
            {
                cab = Download(uri);
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format(Strings.DownloadFailure, uri, e.ToString()));
                return false;
            }

            string ctl;
            try
            {
                ctl = ExtractSingleFileCabinet(cab);
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format(Strings.ExtractFailure, uri, e.ToString()));
                return false;
            }
            finally
            {
                // Runs whether extraction succeeded or threw, so the downloaded cabinet is removed
                // in both cases.
                if (File.Exists(cab))
                    File.Delete(cab);
            }

            try
            {
                NativeMethods.AddCTLToStore(ctl);
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format(Strings.ApplyFailure, uri, e.ToString()));
                return false;
            }
            finally
            {
                // The extracted list is removed after the store call, whether it succeeded or
                // failed.
                if (File.Exists(ctl))
                    File.Delete(ctl);
            }

            Console.WriteLine(string.Format(Strings.ApplySuccess, uri));
            return true;
        }

        private static string Download(Uri uri)
        {
            WebClient wc = new WebClient();
            // The UserAgent setting is a format pattern; the assembly version fills {0} in the
            // default CertBoat/{0}.
            wc.Headers.Add(HttpRequestHeader.UserAgent, string.Format(Settings.Default.UserAgent, Assembly.GetExecutingAssembly().GetName().Version));
            // GetTempFileName creates an empty file, which DownloadFile then overwrites with the
            // response body.
            string temp = Path.GetTempFileName();
            wc.DownloadFile(uri, temp);
            return temp;
        }

        private static string ExtractSingleFileCabinet(string cabPath)
        {
            CabInfo cabinet = new CabInfo(cabPath);
            var files = cabinet.GetFiles();

            // Exactly one file is required; zero or several raise ExtractException, and only then
            // is a temp target created for the sole entry.
            if (files.Count < 1)
                throw new ExtractException(Strings.ExtractFileNotFound);
            else if (files.Count > 1)
                throw new ExtractException(Strings.ExtractMultipleFilesFound);

            string temp = Path.GetTempFileName();
            cabinet.UnpackFile(files[0].Name, temp);
            return temp;
        }

        internal static bool CreateScheduledTask()
        {
            string exe = Assembly.GetExecutingAssembly().Location;
            bool goodPath = false;
            
            // The task can only launch a rooted, existing path ending in .exe, compared without
            // regard to case; any other location is reported and refused.
            if (Path.IsPathRooted(exe) && Path.GetExtension(exe).TrimStart('.').Equals("exe", StringComparison.OrdinalIgnoreCase))
                if (File.Exists(exe))
                    goodPath = true;

            if (!goodPath)
            {
                Console.WriteLine(string.Format(Strings.UnsupportedExecutablePath, exe));
                return false;
            }

            ScheduledTasks tasks = new ScheduledTasks();
            Task task;
            try
            {
                // If CreateTask throws ArgumentException, the task of that name is opened instead,
                // so rerunning rewrites its settings; if opening fails too, false is returned.
                task = tasks.CreateTask(Strings.ScheduledTaskName);
            }
            catch (ArgumentException)
            {
                try
                {
                    task = tasks.OpenTask(Strings.ScheduledTaskName);
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            task.ApplicationName = exe;
            task.Comment = Strings.ScheduledTaskComment;
            task.Creator = "CertBoat";
            // With the two default URIs this gives a four-minute limit.
            task.MaxRunTime = new TimeSpan(0, Settings.Default.CabinetUris.Count * 2, 0); // Allow 2 minutes per Uri
            task.Priority = ProcessPriorityClass.Idle;
            task.Triggers.Add(new DailyTrigger(4, 00)); // Run daily at 4 AM
            task.Flags = TaskFlags.RunOnlyIfLoggedOn | TaskFlags.RunIfConnectedToInternet | TaskFlags.DontStartIfOnBatteries; // Only run when logged on, connected to the internet and not on batteries
            task.Save();
            task.Close();
            tasks.Dispose();
            return true;
        }

        internal static bool RemoveScheduledTask()
        {
            // An ArgumentException from DeleteTask yields false, so Main exits with 1; the finally
            // block disposes the scheduler on both paths.
            ScheduledTasks tasks = new ScheduledTasks();
            try
            {
                tasks.DeleteTask(Strings.ScheduledTaskName);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
            finally
            {
                tasks.Dispose();
            }
        }
    }
}
