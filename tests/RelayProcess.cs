using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the relay stand-in on lines linked in a folder of its own, until disposed.
    /// </summary>
    public sealed class RelayProcess : IDisposable
    {
        private readonly Process m_Process;

        public string Folder { get; private set; }

        public RelayProcess(string arguments, params string[] lines)
        {
            Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var links = lines.Select(Port).ToArray();
            var relay = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Relay.exe");
            m_Process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2}", relay, arguments, string.Join(" ", links)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            m_Process.StandardOutput.ReadLine();
            Assert.True(links.All(File.Exists));
        }

        /// <summary>
        /// The path of a line's end that the program opens.
        /// </summary>
        public string Port(string line)
        {
            return Path.Combine(Folder, line);
        }

        public void Dispose()
        {
            m_Process.Kill();
            m_Process.WaitForExit();
            Thread.Sleep(50);
        }
    }
}
