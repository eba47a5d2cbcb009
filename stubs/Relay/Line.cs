// Part of the serial-line stand-in: a pseudo-terminal pair stands in for a cable. The master end
// is read and written here; the slave end, linked at a path, is what a program opens as its port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Relay
{
    /// <summary>
    /// One end of a pseudo-terminal pair in raw mode.
    /// </summary>
    public sealed class Line : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        private const int O_RDWR_NOCTTY = 0x102;
        private const short POLLIN = 1;

        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")] private static extern int poll(ref PollFd fds, uint count, int timeout);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int symlink(string target, string path);

        private readonly int m_Master;
        private readonly string m_Link;

        /// <summary>
        /// The path of the end a program opens.
        /// </summary>
        public string SlaveName { get; private set; }

        /// <summary>
        /// Makes a pair; with a link path, the slave end is linked there too.
        /// </summary>
        public Line(string link = null)
        {
            m_Master = posix_openpt(O_RDWR_NOCTTY);
            grantpt(m_Master);
            unlockpt(m_Master);
            var termios = new byte[256];
            tcgetattr(m_Master, termios);
            cfmakeraw(termios);
            tcsetattr(m_Master, 0, termios);
            SlaveName = Marshal.PtrToStringAnsi(ptsname(m_Master));
            if (link != null)
            {
                File.Delete(link);
                symlink(SlaveName, link);
                m_Link = link;
                SlaveName = link;
            }
        }

        public void Write(byte[] data)
        {
            write(m_Master, data, (IntPtr)data.Length);
        }

        /// <summary>
        /// Reads until count bytes have come or timeout ms have passed (a negative timeout waits
        /// for ever); returns what came.
        /// </summary>
        public byte[] Read(int count, int timeout = 2000)
        {
            var data = new List<byte>();
            var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            while (data.Count < count)
            {
                var left = timeout < 0 ? -1 : (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                if (timeout >= 0 && left <= 0)
                {
                    break;
                }
                var pfd = new PollFd { fd = m_Master, events = POLLIN };
                if (poll(ref pfd, 1, left) <= 0)
                {
                    continue;
                }
                if ((pfd.revents & POLLIN) == 0)
                {
                    // No program holds the other end open.
                    Thread.Sleep(20);
                    continue;
                }
                var buffer = new byte[Math.Min(count - data.Count, 4096)];
                var n = (int)read(m_Master, buffer, (IntPtr)buffer.Length);
                if (n > 0)
                {
                    data.AddRange(new ArraySegment<byte>(buffer, 0, n));
                }
            }
            return data.ToArray();
        }

        public void Dispose()
        {
            close(m_Master);
            if (m_Link != null)
            {
                File.Delete(m_Link);
            }
        }
    }
}
