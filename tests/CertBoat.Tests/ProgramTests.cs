using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Melvavik.CertBoat.Tests
{
    // Runs the built CertBoat.exe under mono, as a user does, from a copy of its output folder
    // with its own CertBoat.exe.config and its own XDG_DATA_HOME.
    public class ProgramTests : IDisposable
    {
        private static readonly string OutputFolder = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "CertBoat.Tests"), Path.Combine("src", "CertBoat"));
        private static readonly string Version = typeof(ExtractException).Assembly.GetName().Version.ToString();

        private string folder;

        public void Dispose()
        {
            if (folder != null)
                Directory.Delete(folder, true);
        }

        private string NewFolder()
        {
            folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            foreach (string file in Directory.GetFiles(OutputFolder))
                File.Copy(file, Path.Combine(folder, "bin", Path.GetFileName(file)));
            return folder;
        }

        private static int Run(string folder, out string output, params string[] args)
        {
            return Run(Path.Combine(folder, "bin", "CertBoat.exe"), folder, out output, args);
        }

        private static int Run(string exe, string folder, out string output, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(arg => "\"" + arg + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(folder, "data");
            using (Process process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static string JobFile(string folder)
        {
            return Path.Combine(folder, "data", "Tasks", "CertBoat.job");
        }

        [Fact]
        public void HelpPrintsUsageWithEverySwitch()
        {
            string output;
            Assert.Equal(0, Run(NewFolder(), out output, "-help"));
            foreach (string name in new[] { "CertBoat.exe", "-update", "-createscheduledtask", "-removescheduledtask", "-version", "-help" })
                Assert.Contains(name, output);
        }

        [Fact]
        public void VersionPrintsAssemblyVersion()
        {
            string output;
            Assert.Equal(0, Run(NewFolder(), out output, "-version"));
            Assert.Equal(Version, output.Trim());
        }

        [Fact]
        public void UnknownArgumentPrintsMessageAndUsage()
        {
            string output;
            Assert.Equal(2, Run(NewFolder(), out output, "-bogus"));
            Assert.Contains("Unknown argument: -bogus", output);
            Assert.Contains("-createscheduledtask", output);
        }

        [Fact]
        public void CreateScheduledTaskSavesDailyTaskAndSavesItAgain()
        {
            string folder = NewFolder(), output;
            Assert.Equal(0, Run(folder, out output, "-createscheduledtask"));
            string[] expected =
            {
                "ApplicationName=" + Path.Combine(folder, "bin", "CertBoat.exe"),
                "MaxRunTime=00:04:00",
                "Priority=Idle",
                "Flags=RunOnlyIfLoggedOn, RunIfConnectedToInternet, DontStartIfOnBatteries",
                "Trigger=Daily 04:00"
            };
            Assert.Empty(expected.Except(File.ReadAllLines(JobFile(folder))));

            File.WriteAllText(JobFile(folder), "");
            Assert.Equal(0, Run(folder, out output, "/Create-Scheduled-Task"));
            Assert.Empty(expected.Except(File.ReadAllLines(JobFile(folder))));
        }

        [Fact]
        public void CreateScheduledTaskRefusesPathThatIsNoExe()
        {
            string folder = NewFolder(), output;
            string exe = Path.Combine(folder, "bin", "CertBoat.bin");
            File.Move(Path.Combine(folder, "bin", "CertBoat.exe"), exe);
            Assert.Equal(1, Run(exe, folder, out output, "-createscheduledtask"));
            Assert.Contains(exe, output);
            Assert.False(File.Exists(JobFile(folder)));
        }

        [Fact]
        public void RemoveScheduledTaskRunsBeforeCreateAndFailsWhenNone()
        {
            string folder = NewFolder(), output;
            Assert.Equal(1, Run(folder, out output, "-createscheduledtask", "-removescheduledtask"));
            Assert.True(File.Exists(JobFile(folder)));

            Assert.Equal(0, Run(folder, out output, "-removescheduledtask"));
            Assert.False(File.Exists(JobFile(folder)));
            Assert.Equal(1, Run(folder, out output, "--remove-scheduled-task"));
        }
    }
}
