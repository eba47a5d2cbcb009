/*
 * Exercises UsbBulkDevice with its single device routed to a pseudo-terminal. USBBULK_PORT names
 * the terminal's slave end, and registering the vendor and product pair makes the device appear as
 * ID 0. Each test gets a fresh Line and device, and the Line reads what the device writes and the
 * reverse. The allowed-device list, the static events and the counts are shared across tests; this
 * works only because the assembly turns off parallel test runs.
 */
using System;
using System.Linq;
using System.Threading;
using Relay;
using Renrozo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// UsbBulkDevice over the driver stand-in, its one device behind a pseudo-terminal.
    /// </summary>
    public sealed class UsbBulkDeviceTests : IDisposable
    {
        private const int VendorId = 0x2AA3;
        private const int ProductId = 0x0001;
        private readonly Line m_Line = new Line();
        private readonly UsbBulkDevice m_Device = new UsbBulkDevice();

        public UsbBulkDeviceTests()
        {
            // Set before any open, so ID 0 resolves to this test's terminal.
            Environment.SetEnvironmentVariable("USBBULK_PORT", m_Line.SlaveName);
            UsbBulkDevice.AddAllowedDeviceItem(VendorId, ProductId);
        }

        public void Dispose()
        {
            // The device is closed before the terminal it uses goes away.
            m_Device.Dispose();
            m_Line.Dispose();
        }

        [Fact]
        public void ListsAndOpensTheDevice()
        {
            // With one allowed device, only ID 0 is listed.
            Assert.Equal(new[] { 0 }, UsbBulkDevice.GetAvailableDeviceList());
            m_Device.Open(0);
            Assert.True(m_Device.IsOpened);
            Assert.Equal("RZ0000001", m_Device.ToString());
            Assert.Equal("RENROZO", m_Device.VendorName);
            Assert.Equal("USB Bulk Device", m_Device.ProductName);
            Assert.Equal(10206, UsbBulkDevice.DllVersion);
            Assert.Equal(10206, UsbBulkDevice.DriverVersion);
            Assert.NotNull(UsbBulkDevice.DriverCompileDate);
            Assert.NotEqual(0, m_Device.DeviceEnumeratedAtTickCount);
        }

        [Fact]
        public void WritesAndReadsTheLine()
        {
            m_Device.Open(0);
            // Write returns the number of bytes sent, and those bytes reach the Line in order.
            Assert.Equal(3, m_Device.Write(new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, m_Line.Read(3));

            m_Line.Write(new byte[] { 4, 5 });
            var data = new byte[2];
            Assert.Equal(2, m_Device.Read(data, 2));
            Assert.Equal(new byte[] { 4, 5 }, data);

            // A timed read gives what came before the timeout.
            m_Line.Write(new byte[] { 6 });
            // Asks for 4 bytes within 200 ms while only 1 is waiting, so the call returns 1 rather
            // than waiting for more.
            Assert.Equal(1, m_Device.ReadTimed(new byte[4], 4, 200));
        }

        [Fact]
        public void WriteReadSendsThenReadsTheReply()
        {
            m_Device.Open(0);
            // Gives the echo thread up to 3 s to answer.
            m_Device.ReadTimeout = 3000;
            var relay = new Thread(() =>
            {
                var request = m_Line.Read(2);
                // Replies with each byte plus one, so 10, 20 comes back as 11, 21, which a plain
                // echo could not produce.
                m_Line.Write(request.Select(b => (byte)(b + 1)).ToArray());
            });
            relay.Start();
            var reply = new byte[2];
            Assert.Equal(2, m_Device.WriteRead(new byte[] { 10, 20 }, reply));
            // Joined only after the call, so the reply has been sent by the time the buffer is
            // checked.
            relay.Join();
            Assert.Equal(new byte[] { 11, 21 }, reply);
        }

        [Fact]
        public void KeepsModesAndTransferSizes()
        {
            m_Device.Open(0);
            m_Device.WriteMode = UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_WRITE;
            m_Device.ReadMode = UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_READ;
            Assert.Equal(UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_READ, m_Device.ReadMode);
            Assert.Equal(UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_WRITE, m_Device.WriteMode);

            m_Device.ReadMaxTransferSizeDown = 512;
            m_Device.WriteMaxTransferSizeDown = 128;
            Assert.Equal(512, m_Device.ReadMaxTransferSizeDown);
            Assert.Equal(128, m_Device.WriteMaxTransferSizeDown);
            // A zero transfer size is refused with RenrozoException.
            Assert.Throws<RenrozoException>(() => m_Device.ReadMaxTransferSizeDown = 0);
            Assert.True(m_Device.ReadMaxTransferSize > 0);
        }

        [Fact]
        public void ReportsRemovalToTheInstanceAndTheListeners()
        {
            m_Device.Open(0);
            var removed = 0;
            UsbBulkDeviceEventArgs notified = null;
            EventHandler<UsbBulkDeviceEventArgs> listener = (s, e) => notified = e;
            m_Device.OnRemove += (s, e) => removed++;
            UsbBulkDevice.OnDeviceNotification += listener;
            try
            {
                // Counted before removal, so a drop of exactly one can be checked.
                int count = UsbBulkDevice.DeviceCount;
                // Removing the allowed entry acts as an unplug. The open instance's OnRemove fires
                // once and the static listener sees Removed before this call returns.
                UsbBulkDevice.RemoveAllowedDeviceItem(VendorId, ProductId);
                Assert.Equal(1, removed);
                Assert.Equal(UsbBulkDeviceEvent.Removed, notified.EventOccurred);
                Assert.False(UsbBulkDevice.IsDeviceIdPresent(0));
                Assert.Equal(count - 1, UsbBulkDevice.DeviceCount);

                // Opening the unplugged device again fails, as on the first open.
                m_Device.Close();
                // Open with no argument fails once the device is gone, and IsOpened stays false.
                Assert.Throws<RenrozoException>(() => m_Device.Open());
                Assert.False(m_Device.IsOpened);

                // Re-adding brings back ID 0 and raises Added. This also restores the static list
                // as the constructor left it.
                UsbBulkDevice.AddAllowedDeviceItem(VendorId, ProductId);
                Assert.Equal(UsbBulkDeviceEvent.Added, notified.EventOccurred);
                Assert.True(UsbBulkDevice.IsDeviceIdPresent(0));
            }
            finally
            {
                // The static event outlives this instance, so the handler is detached even when an
                // assert fails.
                UsbBulkDevice.OnDeviceNotification -= listener;
            }
        }

        [Fact]
        public void RefusesUseBeforeOpenAndUnknownIds()
        {
            Assert.Throws<RenrozoException>(() => m_Device.Read(new byte[1], 1));
            Assert.Throws<RenrozoException>(() => m_Device.Write(new byte[1], 1));
            // Valid IDs run from 0 to MaxNumDevices - 1. MaxNumDevices itself fails with an
            // IndexOutOfRangeException wrapped in RenrozoException, while the last valid ID just
            // reports that no device is there.
            var outOfRange = Assert.Throws<RenrozoException>(() => m_Device.Open(UsbBulkDevice.MaxNumDevices));
            Assert.IsType<IndexOutOfRangeException>(outOfRange.InnerException);
            Assert.False(UsbBulkDevice.IsDeviceIdPresent(UsbBulkDevice.MaxNumDevices - 1));
            // ID 1 is in range but has no device, so the constructor throws with a "does not
            // exist" message.
            Assert.Contains("does not exist", Assert.Throws<RenrozoException>(() => new UsbBulkDevice(1)).Message);
        }
    }
}
