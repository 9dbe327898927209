/*
 * End-to-end tests that start the built CertBoat.exe under mono and judge it by exit code,
 * standard output and the files it leaves behind. Each test copies the program's output folder
 * into a fresh temporary folder, writes its own CertBoat.exe.config there when needed, and points
 * XDG_DATA_HOME at a data folder inside it, so the job file and trust store land in that folder.
 * Update tests also start a local HTTP server over the repository's files, so cabinets come from
 * stubs and test folders. xUnit makes a new instance per test and disposes it, which deletes that
 * test's folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Melvavik.CertBoat.Tests
{
    // Runs the built CertBoat.exe under mono, as a user does, from a copy of its output folder
    // with its own CertBoat.exe.config and its own XDG_DATA_HOME.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Climbs five folders up from the test output folder to the repository root, from which
        /// Serve answers requests and SetCabinetUris reads the template config.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        /// <summary>
        /// Relies on the program and the tests building into parallel folder trees: swapping
        /// tests/CertBoat.Tests for src/CertBoat in this test output path gives the program's
        /// output path.
        /// </summary>
        private static readonly string OutputFolder = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "CertBoat.Tests"), Path.Combine("src", "CertBoat"));
        /// <summary>
        /// The version of the assembly that holds ExtractException, the program under test;
        /// -version must print it and every download must send it in the User-Agent.
        /// </summary>
        private static readonly string Version = typeof(ExtractException).Assembly.GetName().Version.ToString();

        /// <summary>
        /// Set by NewFolder; stays null when a test never calls it, so Dispose has nothing to
        /// delete.
        /// </summary>
        private string tempFolder;

        public void Dispose()
        {
            if (tempFolder != null)
                Directory.Delete(tempFolder, true);
        }

        private string NewFolder()
        {
            tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(tempFolder, "bin"));
            // Copies only the top-level files of the output folder; subfolders are not copied.
            foreach (string file in Directory.GetFiles(OutputFolder))
                File.Copy(file, Path.Combine(tempFolder, "bin", Path.GetFileName(file)));
            return tempFolder;
        }

        private static int Run(string folder, out string output, params string[] args)
        {
            return Run(Path.Combine(folder, "bin", "CertBoat.exe"), folder, out output, args);
        }

        private static int Run(string exe, string folder, out string output, params string[] args)
        {
            // Each argument is wrapped in double quotes so a path with spaces stays one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(arg => "\"" + arg + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // The program's data (job file, trust store) goes under <folder>/data, away from the
            // user's own folders.
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(folder, "data");
            using (Process process = Process.Start(start))
            {
                // Reading standard output to its end before WaitForExit keeps a full pipe from
                // stalling the child. Standard error is not redirected, so assertions see only
                // standard output.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static void SetCabinetUris(string folder, params string[] uris)
        {
            XDocument config = XDocument.Load(Path.Combine(Root, "stubs", "CertBoat.exe.config"));
            // Single demands exactly one ArrayOfString in the template; its children are replaced
            // by one string element per URI, so no URIs leaves an empty list.
            config.Descendants("ArrayOfString").Single().ReplaceNodes(uris.Select(uri => new XElement("string", uri)));
            config.Save(Path.Combine(folder, "bin", "CertBoat.exe.config"));
        }

        private static string[] StoreFiles(string folder)
        {
            string store = Path.Combine(folder, "data", "SystemCertificates", "trust", "CTLs");
            // Gives an empty array when the program never created the store folder, so a failed
            // update can be asserted as empty.
            return Directory.Exists(store) ? Directory.GetFiles(store) : new string[0];
        }

        private static string JobFile(string folder)
        {
            return Path.Combine(folder, "data", "Tasks", "CertBoat.job");
        }

        // Serves the files of the repository over HTTP on 127.0.0.1 and notes each request's User-Agent.
        private static HttpListener Serve(List<string> userAgents)
        {
            // Binding port 0 lets the system pick a free port; the probe is stopped so
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        // The lock guards the list, which the test thread reads after each run.
                        lock (userAgents)
                            userAgents.Add(context.Request.UserAgent);
                        // The URL path maps straight to a file under Root; for example
                        // /stubs/ctldl/authrootstl.cab serves that cabinet, and a path with no
                        // file gives 404.
                        string path = Path.Combine(Root, context.Request.Url.AbsolutePath.TrimStart('/'));
                        if (File.Exists(path))
                        {
                            byte[] body = File.ReadAllBytes(path);
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else
                            context.Response.StatusCode = 404;
                        // Closing the response ends each request; every request, including a 404,
                        // is recorded first.
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
            // GetContext throws once the test calls Stop, which ends the loop; the thread is a
            // background thread, so it never keeps the test process alive.
            return listener;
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
            // Except checks only that each expected line is present, in any order; other lines
            // such as Comment and Creator may hold anything.
            Assert.Empty(expected.Except(File.ReadAllLines(JobFile(folder))));

            // Leaves the job file present but empty. The stub's CreateTask throws when the file
            // exists, so exit 0 below shows the program replaces an existing task; the run also
            // shows a slash prefix, mixed case and hyphens are accepted.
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
            // Runs the renamed file directly; the program must exit 1, name that path, and save no
            // task.
            Assert.Equal(1, Run(exe, folder, out output, "-createscheduledtask"));
            Assert.Contains(exe, output);
            Assert.False(File.Exists(JobFile(folder)));
        }

        [Fact]
        public void RemoveScheduledTaskRunsBeforeCreateAndFailsWhenNone()
        {
            string folder = NewFolder(), output;
            // With both switches, remove runs first and fails because no task exists, which gives
            // exit 1, yet the create still happens.
            Assert.Equal(1, Run(folder, out output, "-createscheduledtask", "-removescheduledtask"));
            Assert.True(File.Exists(JobFile(folder)));

            Assert.Equal(0, Run(folder, out output, "-removescheduledtask"));
            Assert.False(File.Exists(JobFile(folder)));
            // The double-dash spelling is accepted too; it fails because the task is already gone.
            Assert.Equal(1, Run(folder, out output, "--remove-scheduled-task"));
        }

        [Fact]
        public void UpdateAddsEachCabinetsFileToTrustStoreAndGoesOnAfterFailure()
        {
            List<string> userAgents = new List<string>();
            HttpListener listener = Serve(userAgents);
            try
            {
                string folder = NewFolder(), output;
                string[] uris = { "stubs/ctldl/authrootstl.cab", "missing.cab", "stubs/ctldl/disallowedcertstl.cab" };
                SetCabinetUris(folder, uris.Select(uri => listener.Prefixes.Single() + uri).ToArray());

                // No arguments means an update. The 404 on missing.cab is reported, but the run
                // still exits 0 because the other two cabinets were applied.
                Assert.Equal(0, Run(folder, out output));
                foreach (string uri in new[] { uris[0], uris[2] })
                    Assert.Contains("Added the trust list from " + listener.Prefixes.Single() + uri, output);
                string[] expected = { "authroot.stl", "disallowedcert.stl" };
                // The store's file names are not fixed, so contents are compared as sorted Base64
                // strings against the two .stl files in stubs/ctldl.
                Assert.Equal(expected.Select(name => Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Root, "stubs", "ctldl", name)))).OrderBy(s => s),
                    StoreFiles(folder).Select(file => Convert.ToBase64String(File.ReadAllBytes(file))).OrderBy(s => s));
                // Exactly three requests, one per URI including the failed one, each with the
                // User-Agent CertBoat/<version>.
                Assert.Equal(Enumerable.Repeat("CertBoat/" + Version, 3), userAgents);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Theory]
        [InlineData(null, "No cabinet URIs are set.")]
        [InlineData("no uri", "Invalid cabinet URI")]
        [InlineData("{0}missing.cab", "Could not download {0}missing.cab")]
        [InlineData("{0}stubs/ctldl/authroot.stl", "Could not extract the trust list from {0}stubs/ctldl/authroot.stl")]
        [InlineData("{0}tests/CertBoat.Tests/twofiles.cab", "The cabinet holds more than one file.")]
        [InlineData("{0}tests/CertBoat.Tests/notder.cab", "Could not add the trust list from {0}tests/CertBoat.Tests/notder.cab")]
        public void UpdateFailureIsPrintedAndExitsOneWhenNothingApplied(string uri, string message)
        {
            HttpListener listener = Serve(new List<string>());
            try
            {
                string folder = NewFolder(), output;
                string prefix = listener.Prefixes.Single();
                // {0} becomes the server prefix, which ends in a slash; "no uri" holds no
                // placeholder and stays as written, and null gives an empty URI list.
                SetCabinetUris(folder, uri == null ? new string[0] : new[] { string.Format(uri, prefix) });

                // Each case sets at most one cabinet URI, so a single failure means nothing was
                // applied, giving exit 1 and an empty store.
                Assert.Equal(1, Run(folder, out output, "-update"));
                Assert.Contains(string.Format(message, prefix), output);
                Assert.Empty(StoreFiles(folder));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
