using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the built programs under Mono, as their README start commands do. They share this test
    /// run's HOME (a folder of its own, set by the test command), so the tests read their registry
    /// and files.
    /// </summary>
    static class Programs
    {
        public static string Home { get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); } }

        public static Process Start(string exe, string args, params string[] env)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args);
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            foreach (string pair in env)
            {
                int equals = pair.IndexOf('=');
                info.EnvironmentVariables[pair.Substring(0, equals)] = pair.Substring(equals + 1);
            }
            return Process.Start(info);
        }

        public static int Run(string exe, string args, params string[] env)
        {
            using (Process process = Start(exe, args, env))
            {
                Assert.True(process.WaitForExit(30000), exe + " did not end");
                return process.ExitCode;
            }
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 30000, "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// True when an X window of that name is mapped on the display.
        /// </summary>
        public static bool WindowShown(string name)
        {
            ProcessStartInfo info = new ProcessStartInfo("xwininfo", "-name \"" + name + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Contains("IsViewable");
            }
        }
    }

    /// <summary>
    /// An HTTP server on this machine that answers every GET with Body, directly or as a proxy.
    /// </summary>
    sealed class VersionServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        public volatile string Body;
        public int Requests;
        public readonly string Url;
        public readonly string Proxy;

        public VersionServer(string body)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Body = body;
            Proxy = "http://127.0.0.1:" + port;
            Url = Proxy + "/version.txt";
            m_listener.Prefixes.Add("http://*:" + port + "/");
            m_listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        private void serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = m_listener.GetContext();
                    byte[] body = Encoding.ASCII.GetBytes(Body);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    Interlocked.Increment(ref Requests);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
