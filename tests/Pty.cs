using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A pseudo-terminal pair standing in for a serial cable: the code under test opens SlaveName,
    /// and the test reads and writes the master end.
    /// </summary>
    public sealed class Pty : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int poll(ref PollFd fds, uint count, int timeout);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);

        private readonly int m_Master;

        public string SlaveName { get; private set; }

        public Pty()
        {
            m_Master = posix_openpt(0x102); // O_RDWR | O_NOCTTY
            grantpt(m_Master);
            unlockpt(m_Master);
            SlaveName = Marshal.PtrToStringAnsi(ptsname(m_Master));
        }

        public void Write(byte[] data)
        {
            write(m_Master, data, (IntPtr)data.Length);
        }

        /// <summary>
        /// Reads until count bytes have come or timeout ms have passed.
        /// </summary>
        public byte[] Read(int count, int timeout = 2000)
        {
            var data = new List<byte>();
            var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            while (data.Count < count)
            {
                var left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                var pfd = new PollFd { fd = m_Master, events = 1 };
                if (left <= 0)
                {
                    break;
                }
                if (poll(ref pfd, 1, left) <= 0)
                {
                    continue;
                }
                var buffer = new byte[count - data.Count];
                var n = (int)read(m_Master, buffer, (IntPtr)buffer.Length);
                if (n <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                data.AddRange(new ArraySegment<byte>(buffer, 0, n));
            }
            return data.ToArray();
        }

        public void Dispose()
        {
            close(m_Master);
        }
    }
}
