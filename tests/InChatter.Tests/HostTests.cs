/*
 * Starts each of the two hosts as its own process, logs a Peer in over net.tcp port 1121, then
 * stops the host and checks that it is gone. The console host is stopped by writing "exit" to its
 * standard input. The Windows service host runs under mono-service and is killed by the process id
 * that mono-service writes to a lock file. Retry polls a check every 200 ms, 50 times, and counts
 * a thrown exception as a failed try.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace InChatter.Tests
{
    [Collection("hosts")]
    public class HostTests
    {
        [Fact]
        public void ConsoleHostServesUntilExitIsTyped()
        {
            Process host = HostFixture.Start();
            using (var client = new Peer("console"))
            {
                Assert.True(client.Login());
            }
            host.StandardInput.WriteLine("exit");
            // The host gets ten seconds to exit after "exit"; if it is still running, the test
            // fails.
            Assert.True(host.WaitForExit(10000));
        }

        [Fact]
        public void WindowsServiceHostServesUnderMonoServiceUntilStopped()
        {
            string lockFile = Path.Combine(Path.GetTempPath(), "inchatter-test.lock");
            // A stale lock file is removed so that the kill in the finally block reads the id
            // written by this run.
            File.Delete(lockFile);
            Run("mono-service", "-l:" + lockFile + " " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InChatterServiceWSHost.exe"));
            try
            {
                // The WSDL on HTTP port 1378 serves as the readiness signal, because Peer opens
                // its TCP channel inside its constructor.
                Assert.True(Retry(() => new WebClient().DownloadString("http://localhost:1378/InChatter?wsdl").Contains("wsdl:definitions")));
                using (var client = new Peer("service"))
                {
                    Assert.True(client.Login());
                    Assert.Equal("", client.Chat.GetOnlineClient());
                }
            }
            finally
            {
                // This is in finally so the service is stopped even when an assertion above fails.
                Run("kill", File.ReadAllText(lockFile));
            }
            // Binding loopback port 1121 throws while the service still holds it, which Retry
            // counts as a failure, so this passes only once the port is free.
            Assert.True(Retry(() =>
            {
                var listener = new TcpListener(IPAddress.Loopback, 1121);
                listener.Start();
                listener.Stop();
                return true;
            }));
        }

        private static void Run(string program, string arguments)
        {
            Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        /// True once the check passes within ten seconds.
        /// </summary>
        private static bool Retry(Func<bool> check)
        {
            // 50 tries at 200 ms apart come to about ten seconds.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    if (check())
                        return true;
                }
                catch
                {
                }
                Thread.Sleep(200);
            }
            return false;
        }
    }
}
