using System.Runtime.InteropServices;
using System.Text;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

namespace Renrozo
{
    /// <summary>
    /// Holds the raw driver imports together with thin wrappers that pin managed arrays or unwrap
    /// IntPtr values before calling them. The native integer handle returned by Open is what every
    /// per-device call expects, and each wrapper passes the driver's result straight through
    /// without checking it.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_Read", CharSet = CharSet.Auto, SetLastError = true)]
        internal static unsafe extern int _Read(int hDevice, void* pBuffer, int BytesToRead);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_ReadTimed", CharSet = CharSet.Auto, SetLastError = true)]
        internal static unsafe extern int _Read(int hDevice, void* pBuffer, int BytesToRead, uint ms);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_Write", CharSet = CharSet.Auto, SetLastError = true)]
        internal static unsafe extern int _Write(int hDevice, void* pBuffer, int BytesToWrite);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_WriteTimed", CharSet = CharSet.Auto, SetLastError = true)]
        internal static unsafe extern int _Write(int hDevice, void* pBuffer, int BytesToWrite, uint ms);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_WriteRead", CharSet = CharSet.Auto, SetLastError = true)]
        internal static unsafe extern int _WriteRead(int hDevice, void* pWrBuffer, int BytesToWrite, void* pRdBuffer, int BytesToRead);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetConfigDescriptor", CharSet = CharSet.Auto, SetLastError = true)]
        internal static unsafe extern int _GetConfigDescriptor(int hDevice, void* pBuffer, int BufferSize);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_Init", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern void _Init(UsbBulkNotificationFunc pfNotification, System.IntPtr pContext);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_Close", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern void Close(int hDevice);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_Open", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int Open(uint DevIndex);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_AddAllowedDeviceItem", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern void AddAllowedDeviceItem(ushort VendorId, ushort ProductId);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_RemoveAllowedDeviceItem", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern void RemoveAllowedDeviceItem(ushort VendorId, ushort ProductId);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_CancelRead", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern void CancelRead(int hDevice);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetReadMaxTransferSize", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint GetReadMaxTransferSize(int hDevice);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetWriteMaxTransferSize", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint GetWriteMaxTransferSize(int hDevice);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_ResetPipe", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int ResetPipe(int hDevice);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_ResetDevice", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int ResetDevice(int hDevice);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_SetReadTimeout", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern void SetReadTimeout(int hDevice, int Timeout);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_SetWriteTimeout", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern void SetWriteTimeout(int hDevice, int Timeout);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetEnumTickCount", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint GetEnumTickCount(int hDevice);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetReadMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint GetReadMaxTransferSizeDown(int hDevice);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetWriteMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint GetWriteMaxTransferSizeDown(int hDevice);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_SetWriteMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint SetWriteMaxTransferSizeDown(int hDevice, uint TransferSize);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_SetReadMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint SetReadMaxTransferSizeDown(int hDevice, uint TransferSize);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetDriverVersion", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint GetDriverVersion();
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetVersion", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint GetVersion();
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetSN", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
        internal static extern uint GetSN(int hDevice, [MarshalAs(UnmanagedType.LPStr)] StringBuilder pBuffer, uint BufferSize);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetDriverCompileDate", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
        internal static extern uint GetDriverCompileDate([MarshalAs(UnmanagedType.LPStr)] StringBuilder s, uint Size);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetVendorName", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
        internal static extern uint GetVendorName(int hDevice, [MarshalAs(UnmanagedType.LPStr)] StringBuilder s, uint Size);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetProductName", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
        internal static extern uint GetProductName(int hDevice, [MarshalAs(UnmanagedType.LPStr)] StringBuilder s, uint Size);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_SetMode", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint SetMode(int hDevice, uint Mode);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_GetMode", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint GetMode(int hDevice);
        /// <summary>
        /// DllImport to original USBBULK Driver DLL
        /// </summary>
        [DllImportAttribute("USBBulk.dll", EntryPoint = "USBBULK_FlushRx", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int FlushRx(int hDevice);
        /// <summary>
        /// P/Invoke Method for USBBULK_Read
        /// </summary>
        /// <param name="hDevice">Device Handle</param>
        /// <param name="pBuffer">Array to read into</param>
        /// <param name="NumBytes">Number of bytes to read</param>
        /// <param name="timeOut">Timeout in ms</param>
        /// <returns>Bytes totally read</returns>
        [SuppressMessage("Microsoft.Security", "CA2136:TransparentMethodsMustDeferToAuthorizedCode", Justification = "This code is not designed to be used in potentially malicious environments where it requires being Transparent.")]
        internal static unsafe int Read(int hDevice, byte[] pBuffer, int NumBytes, int timeOut)
        {
            // Assigned inside the fixed block and returned after it, so the pin on the array is
            // released before the method returns.
            int recv;
            // Pins the array so the garbage collector cannot move it while the driver writes into
            // it. A null or empty array yields a null pointer here, and NumBytes is not checked
            // against the array length.
            fixed (byte *ptrBuffer = pBuffer)
            {
                // A timeout of zero selects the untimed read entry point rather than passing zero
                // to the timed one.
                if (timeOut == 0)
                {
                    recv = _Read(hDevice, ptrBuffer, NumBytes);
                }
                else
                {
                    // A negative timeout becomes a large unsigned value in this cast; for example
                    // -1 becomes 4294967295 ms.
                    recv = _Read(hDevice, ptrBuffer, NumBytes, (uint)timeOut);
                }
            }
            return recv;
        }
        /// <summary>
        /// P/Invoke Method for USBBULK_Read
        /// </summary>
        /// <param name="hDevice">Device Handle</param>
        /// <param name="pBuffer">Pointer representing array to read into</param>
        /// <param name="NumBytes">Number of bytes to read</param>
        /// <param name="timeOut">Timeout in ms</param>
        /// <returns>Bytes totally read</returns>
        [SuppressMessage("Microsoft.Security", "CA2136:TransparentMethodsMustDeferToAuthorizedCode", Justification = "This code is not designed to be used in potentially malicious environments where it requires being Transparent.")]
        internal static unsafe int Read(int hDevice, System.IntPtr pBuffer, int NumBytes, int timeOut)
        {
            int recv;
            // Same zero-means-untimed rule as the array overload. The caller owns the unmanaged
            // memory behind the pointer and must keep it valid and at least NumBytes long for the
            // whole call.
            if (timeOut == 0)
            {
                recv = _Read(hDevice, pBuffer.ToPointer(), NumBytes);
            }
            else
            {
                // As in the array overload, a negative timeout wraps to a large unsigned
                // millisecond value.
                recv = _Read(hDevice, pBuffer.ToPointer(), NumBytes, (uint)timeOut);
            }
            return recv;
        }

        /// <summary>
        /// P/Invoke Method for USBBULK_Write
        /// </summary>
        /// <param name="hDevice">Device Handle</param>
        /// <param name="pBuffer">Array to write from</param>
        /// <param name="NumBytes">Number of bytes to write</param>
        /// <returns>Bytes totally written</returns>
        [SuppressMessage("Microsoft.Security", "CA2136:TransparentMethodsMustDeferToAuthorizedCode", Justification = "This code is not designed to be used in potentially malicious environments where it requires being Transparent.")]
        internal static unsafe int Write(int hDevice, byte[] pBuffer, int NumBytes)
        {
            // The result is returned unchanged, so a short count or an error code from the driver
            // reaches the caller as is.
            int got;
            // Pinning keeps the array in place for the duration of the native write; NumBytes is
            // not checked against the array length.
            fixed (byte* ptrBuffer = pBuffer)
            {
                got = _Write(hDevice, ptrBuffer, NumBytes);
            }
            return got;
        }
        /// <summary>
        /// P/Invoke Method for USBBULK_Write
        /// </summary>
        /// <param name="hDevice">Device Handle</param>
        /// <param name="pBuffer">Pointer representing array to write from</param>
        /// <param name="NumBytes">Number of bytes to write</param>
        /// <returns>Bytes totally written</returns>
        [SuppressMessage("Microsoft.Security", "CA2136:TransparentMethodsMustDeferToAuthorizedCode", Justification = "This code is not designed to be used in potentially malicious environments where it requires being Transparent.")]
        internal static unsafe int Write(int hDevice, System.IntPtr pBuffer, int NumBytes)
        {
            // No pinning is done here; the caller must keep the memory behind the pointer valid
            // and unmoved until the call returns.
            return _Write(hDevice, pBuffer.ToPointer(), NumBytes);
        }
        /// <summary>
        /// P/Invoke Method for USBBULK_WriteRead
        /// </summary>
        /// <param name="hDevice">Device Handle</param>
        /// <param name="pWrBuffer">Array to write from</param>
        /// <param name="WrNumBytes">Number of bytes to write</param>
        /// <param name="pRdBuffer">Array to read into</param>
        /// <param name="RdNumBytes">Number of bytes to read</param>
        /// <returns>Result of the native write/read call</returns>
        [SuppressMessage("Microsoft.Security", "CA2136:TransparentMethodsMustDeferToAuthorizedCode", Justification = "This code is not designed to be used in potentially malicious environments where it requires being Transparent.")]
        internal static unsafe int WriteRead(int hDevice, byte[] pWrBuffer, int WrNumBytes, byte[] pRdBuffer, int RdNumBytes)
        {
            int wrRd;
            // Both arrays are pinned in nested fixed blocks, so neither can move while the driver
            // performs the write followed by the read.
            fixed (byte* ptrWrBuffer = pWrBuffer)
            {
                // The read buffer must be large enough for RdNumBytes; only the pointer is passed,
                // not the array length.
                fixed (byte* ptrRdBuffer = pRdBuffer)
                {
                    wrRd = _WriteRead(hDevice, ptrWrBuffer, WrNumBytes, ptrRdBuffer, RdNumBytes);
                }
            }
            return wrRd;
        }
        /// <summary>
        /// P/Invoke Method for USBBULK_WriteRead
        /// </summary>
        /// <param name="hDevice">Device Handle</param>
        /// <param name="pWrBuffer">Pointer representing array to write from</param>
        /// <param name="WrNumBytes">Number of bytes to write</param>
        /// <param name="pRdBuffer">Pointer representing array to read to</param>
        /// <param name="RdNumBytes">Number of bytes to read</param>
        /// <returns>Result of the native write/read call</returns>
        [SuppressMessage("Microsoft.Security", "CA2136:TransparentMethodsMustDeferToAuthorizedCode", Justification = "This code is not designed to be used in potentially malicious environments where it requires being Transparent.")]
        internal static unsafe int WriteRead(int hDevice, System.IntPtr pWrBuffer, int WrNumBytes, System.IntPtr pRdBuffer, int RdNumBytes)
        {
            // Both pointers are passed straight through; the caller must keep both unmanaged
            // regions valid for the whole call.
            return _WriteRead(hDevice, pWrBuffer.ToPointer(), WrNumBytes, pRdBuffer.ToPointer(), RdNumBytes);
        }
        /// <summary>
        /// P/Invoke Method for USBBULK_GetConfigDescriptor
        /// </summary>
        /// <param name="hDevice">Device Handle</param>
        /// <param name="pBuffer">Array to write Config Descriptor to</param>
        /// <param name="Size">Number of bytes to read</param>
        /// <returns>Number of Bytes read</returns>
        [SuppressMessage("Microsoft.Security", "CA2136:TransparentMethodsMustDeferToAuthorizedCode", Justification = "This code is not designed to be used in potentially malicious environments where it requires being Transparent.")]
        internal static unsafe int GetConfigDescriptor(int hDevice, byte[] pBuffer, int Size)
        {
            int got;
            // The array must hold at least Size bytes, because the driver receives only the
            // pointer and the requested size.
            fixed (byte* ptrBuffer = pBuffer)
            {
                got = _GetConfigDescriptor(hDevice, ptrBuffer, Size);
            }
            return got;
        }
        
        /// <summary>
        /// P/Invoke Method for USBBULK_Init
        /// </summary>
        /// <param name="pfNotification">Callback to be called by the USBBulk driver and passed a short containing notification information on state changes in the USB Port</param>
        /// <param name="pContext">Context information</param>
        internal static void Init(UsbBulkNotificationFunc pfNotification, System.IntPtr pContext)
        {
            // Only the delegate is passed to native code. The caller must keep a reference to it
            // for as long as the driver may call back, since the marshalled pointer does not keep
            // the delegate from being collected.
            _Init(pfNotification, pContext);
        }
    } 
}
