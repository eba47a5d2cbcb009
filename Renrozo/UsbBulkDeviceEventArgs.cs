using System;

namespace Renrozo
{
    /// <summary>
    /// EventArgs class holding information about USB Bulk Driver Device state changes
    /// </summary>
    public class UsbBulkDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs a new instance of UsbBulkDeviceEventArgs
        /// </summary>
        /// <param name="deviceIndex">A Integer representing a device index contained in an array of Devices</param>
        /// <param name="eventOccurred">An Enum value of UsbBulkDeviceEvent representing the registered USB Device state change.</param>
        public UsbBulkDeviceEventArgs(int deviceIndex, UsbBulkDeviceEvent eventOccurred)
        {
            // No range check is made here; the index is stored as given and is only meaningful
            // against the device array the raiser used.
            DeviceIndex = deviceIndex;
            // Both properties have private setters, so the values are fixed once the event
            // arguments are built and handlers cannot change them for later handlers.
            EventOccurred = eventOccurred;
        }

        /// <summary>
        /// Gets the deviceIndex of the device whose state changed
        /// </summary>
        public int DeviceIndex { get; private set; }

        /// <summary>
        /// Gets the state of the device whose state changed
        /// </summary>
        public UsbBulkDeviceEvent EventOccurred { get; private set; }
    }
}
