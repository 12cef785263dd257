extern alias lucid;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using UpdateChecker = lucid::common.VersionUpdateChecker;
using timedBGWorker = lucid::common.timedBGWorker;

namespace Tests
{
    public class LucidServicesTests
    {
        private const string c_key = @"SOFTWARE\SynoZo\LucidDriver";

        private static string readValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(c_key))
            {
                return key == null ? null : (string)key.GetValue(name);
            }
        }

        private static void writeValue(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(c_key))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Seconds from now to the next check that the registry holds.
        /// </summary>
        private static double secondsToNextCheck()
        {
            string stored = readValue(UpdateChecker.c_timeToCheckUpdate_RegKey);
            return (DateTime.ParseExact(stored, UpdateChecker.c_dateTimeFormat, CultureInfo.InvariantCulture) - DateTime.Now).TotalSeconds;
        }

        [Theory]
        [InlineData("")]
        [InlineData("virtu home")]
        [InlineData("driver")]
        public void ABadCommandLineExitsWithMinusOne(string args)
        {
            Assert.Equal(255, Programs.Run("LucidServices.exe", args));
        }

        [Fact]
        public void OnAFreshProfileTheFirstCheckRunsAtOnceAndAnUpdateIsRecheckedInADay()
        {
            Registry.CurrentUser.DeleteSubKeyTree(c_key, false);
            using (VersionServer server = new VersionServer("1.3.0"))
            {
                Process program = Programs.Start("LucidServices.exe", "virtu", "http_proxy=" + server.Proxy);
                try
                {
                    Programs.WaitFor(() => server.Requests == 1 && secondsToNextCheck() > 3600, "the first check");
                    Assert.InRange(secondsToNextCheck(), 86400 - 60, 86400);
                }
                finally
                {
                    Programs.Stop(program);
                }
            }
        }

        [Fact]
        public void CheckUpdateNowSetByAnotherProcessRunsTheCheckAndIsCleared()
        {
            Registry.CurrentUser.DeleteSubKeyTree(c_key, false);
            UpdateChecker.setNextTimeToCheckForUpdate(UpdateChecker.c_nextCheckOnUpdate);
            using (VersionServer server = new VersionServer("1.2.111"))
            {
                Process program = Programs.Start("LucidServices.exe", "Virtu", "http_proxy=" + server.Proxy);
                try
                {
                    Thread.Sleep(3000);
                    Assert.Equal(0, server.Requests);
                    writeValue(UpdateChecker.c_checkUpdateNow_RegKey, "1");
                    Programs.WaitFor(() => server.Requests == 1 && readValue(UpdateChecker.c_checkUpdateNow_RegKey) == "0", "the check");
                    Programs.WaitFor(() => secondsToNextCheck() > 86400 * 6, "a week ahead");
                }
                finally
                {
                    Programs.Stop(program);
                }
            }
        }

        [Theory]
        [InlineData("1.10.0", UpdateChecker.EShouldUpdate.e_su_update)]
        [InlineData("1.2.111", UpdateChecker.EShouldUpdate.e_su_noUpdate)]
        [InlineData("", UpdateChecker.EShouldUpdate.e_su_error)]
        public void CheckForUpdateComparesVersionsAsNumbers(string served, UpdateChecker.EShouldUpdate expected)
        {
            using (VersionServer server = new VersionServer(served))
            {
                Assert.Equal(expected, UpdateChecker.checkForUpdate(server.Url));
            }
        }

        [Fact]
        public void TheNextCheckIsNowWhenNothingIsStoredElseTheStoredTime()
        {
            Registry.CurrentUser.DeleteSubKeyTree(c_key, false);
            Assert.Equal(1, UpdateChecker.getNextTimeToCheckForUpdateInSecs());
            Assert.InRange(secondsToNextCheck(), -5, 0);

            UpdateChecker.setNextTimeToCheckForUpdate(100 * 1000);
            Assert.InRange(UpdateChecker.getNextTimeToCheckForUpdateInSecs(), 95, 100);
        }

        [Fact]
        public void CheckUpdateNowIsFalseUntilSet()
        {
            Registry.CurrentUser.DeleteSubKeyTree(c_key, false);
            Assert.False(UpdateChecker.getCheckUpdateNowKey());
            Assert.Equal("0", readValue(UpdateChecker.c_checkUpdateNow_RegKey));
            UpdateChecker.setCheckUpdateNowKey(true);
            Assert.True(UpdateChecker.getCheckUpdateNowKey());
            UpdateChecker.setCheckUpdateNowKey(false);
            Assert.False(UpdateChecker.getCheckUpdateNowKey());
        }

        [Fact]
        public void RestartTimerAtZeroRunsTheWorkerAndCompletesOnTheMessageLoopThread()
        {
            int workerThread = 0, completedThread = 0, loopThread = 0;
            Thread loop = new Thread(() =>
            {
                loopThread = Thread.CurrentThread.ManagedThreadId;
                timedBGWorker worker = new timedBGWorker(
                    (sender, e) => { workerThread = Thread.CurrentThread.ManagedThreadId; },
                    (sender, e) => { completedThread = Thread.CurrentThread.ManagedThreadId; },
                    3600);
                ThreadPool.QueueUserWorkItem(state => worker.RestartTimer(0));
                Stopwatch watch = Stopwatch.StartNew();
                while (completedThread == 0 && watch.ElapsedMilliseconds < 20000)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            });
            loop.Start();
            loop.Join();
            Assert.NotEqual(0, workerThread);
            Assert.NotEqual(loopThread, workerThread);
            Assert.Equal(loopThread, completedThread);
        }
    }
}
