/*
 * Runs every xunit test in this assembly inside the current process and prints one line per result
 * and a total. The tests run one after another. They share a per-process temporary folder, which
 * is named through environment variables set before the run starts. The exit code tells whether
 * the run succeeded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using Xunit.Runners;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALVABEX.Tests
{
    /// <summary>
    /// Runs the tests of this executable, so that it is the entry assembly that UsbInfoHandler looks beside.
    /// </summary>
    class Program
    {
        static int Main()
        {
            // the USB bus, the registry and the Windows folder of the stand-ins live in a fresh temporary folder
            string root = Path.Combine(Path.GetTempPath(), "calvabex-tests-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(root);
            // UpdaterTests reads USB_STANDIN_BUS to place device files that the USB port opens.
            Environment.SetEnvironmentVariable("USB_STANDIN_BUS", Path.Combine(root, "bus"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            Environment.SetEnvironmentVariable("WINDIR", Path.Combine(root, "windows"));
            int passed = 0, failed = 0;
            ManualResetEvent finished = new ManualResetEvent(false);
            // Without an AppDomain the tests run in this process, so they see the environment
            // variables set just above.
            using (AssemblyRunner runner = AssemblyRunner.WithoutAppDomain(typeof(Program).Assembly.Location))
            {
                runner.OnTestPassed = info => { passed++; Console.WriteLine("passed " + info.TestDisplayName); };
                runner.OnTestFailed = info => { failed++; Console.WriteLine("FAILED " + info.TestDisplayName + ": " + info.ExceptionMessage + "\n" + info.ExceptionStackTrace); };
                // An error reported outside a test still counts as a failure, so it can't yield
                // exit code 0.
                runner.OnErrorMessage = info => { failed++; Console.WriteLine("ERROR " + info.ExceptionMessage); };
                runner.OnExecutionComplete = info => finished.Set();
                runner.Start();
                // Completion is signalled before the runner goes back to Idle, so the loop waits
                // until it is idle before it is disposed.
                finished.WaitOne();
                while (runner.Status != AssemblyRunnerStatus.Idle)
                    Thread.Sleep(100);
            }
            // Deletes the bus, registry and windows folders with everything the tests left in
            // them.
            Directory.Delete(root, true);
            Console.WriteLine(passed + " passed, " + failed + " failed");
            // A run with no passed test counts as a failure. For example, 0 passed and 0 failed
            // returns 1.
            return failed == 0 && passed > 0 ? 0 : 1;
        }
    }
}
