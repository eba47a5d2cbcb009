namespace Renrozo {
	using System;
	using System.IO;
	using System.Text;
	using System.Runtime.InteropServices;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Reflection;

	/// <summary>
	/// This is the callback function for device notifications, eg. for device that are added or
	/// removed.  Use this function to keep track of available devices.
	/// </summary>
	/// <param name="context">The pointer to an object that can be passed to the notification callback
	/// function, which in our .NET wrapper case is null.
	/// </param> 
	/// <param name="deviceIndex">The device id that is added or removed
	/// </param> 
	/// <param name="eventOccurred">Specifies if the device was added or removed.
	/// </param> 
	internal delegate void UsbBulkNotificationFunc(IntPtr context, uint deviceIndex, UsbBulkDeviceEvent eventOccurred);

	/// <summary>
	/// This structure which is used internal by the wrap is used to store VendorID and ProductID
	/// from and RENROZO USB Bulck device. It is only here to retrieve information about RENROZO
	/// devices on the.
	/// </summary>
	internal struct UsbBulkDevInfo {
		/// <summary>
		/// This is the VendorID of the device
		/// </summary>
		ushort VendorId;
		/// <summary>
		/// This value stands for the product id of the RENROZO USB Bulk device
		/// </summary>
		ushort ProductId;
		/// <summary>
		/// The serial number of a RENROZO device
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
		byte[] acSN;
		/// <summary>
		/// This value is the name of a RENROZO device
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
		byte[] acDevName;
	}

	/// <summary>
	/// <para>This class provides an interface to communicate with USB devices by RENROZO. The
	/// underlying driver supports many advanced USB functions which are not covered by this class.
	/// This class should be taken as a template for an own implementation and does not cover all
	/// features of the RENROZO USBBULKDLL. This DLL is available as an alternative interface
	/// for communication to RENROZO hardware.</para>
	/// </summary>
	/// <remarks>
	/// <para>There is some overhead, regarding speed when using the .NET driver instead of the
	/// native RENROZO driver. The greater overhead stems from the limited array passing length
	/// when marshaling C arrays to .NET. Otherwise, you can choose the .NET interface to decrease
	/// programming effort and OS interacting code (WinUsb code).</para>
	/// <para>NOTE: Do not use the DLL’s in the "Build\Windows" folder.They are not for .NET and
	/// are only referenced here for documentation purposes.It is allowed to reference them on your
	/// side, though.</para>
	/// <para><b>Exception handling</b></para>
	/// <list type="table">
	/// <item>
	/// <description>All methods throw RenrozoException</description>
	/// </item>
	/// <item>
	/// <description>The property ReadMaxTransferSize throws RenrozoException</description>
	/// </item>
	/// <item>
	/// <description>The property WriteMaxTransferSize throws RenrozoException</description>
	/// </item>
	/// <item>
	/// <description>The property ReadMaxTransferSizeDown throws RenrozoException</description>
	/// </item>
	/// <item>
	/// <description>The property WriteMaxTransferSizeDown throws RenrozoException</description>
	/// </item>
	/// <item>
	/// <description>The property ReadTimeout throws RenrozoException</description>
	/// </item>
	/// <item>
	/// <description>The property WriteTimeout throws RenrozoException</description>
	/// </item>
	/// <item>
	/// <description>All other properties throw InvalidOperationException</description>
	/// </item>
	/// </list>
	/// </remarks>
	[ComVisible(true)]
	public class UsbBulkDevice : IDisposable {
		#region Definitions
		/// <summary>
		/// This struct is used internally to filter device ID's and PID's
		/// </summary>
		struct UsbIdList {
			/// <summary>
			/// This is the vendorId of a device that should be allowed to be enumerated and used by a RENROZO device.
			/// </summary>
			public ushort VendorId;
			/// <summary>
			/// This is the productId of a device that should be allowed to be enumerated.
			/// </summary>
			public ushort ProductId;

			/// <summary>
			/// Constructor to initialize the struct with the VID and PID as ushort
			/// </summary>
			/// <param name="vendorId">The vendor identifier to add to the allowed device list.</param>
			/// <param name="productId">The product identifier to add to the allowed device list.</param>
			public UsbIdList(ushort vendorId, ushort productId) {
				this.VendorId = vendorId;
				this.ProductId = productId;
			}
		}
		/// <summary>
		/// Stores the object instances together with their device ids.
		/// </summary>
		struct DeviceInstances {
			/// <summary>
			/// Two entries are equal when deviceIndex and the Instance reference both match;
			/// List.Remove on ObjInstances relies on this default value equality.
			/// </summary>
			public int deviceIndex;
			public UsbBulkDevice Instance;
			public DeviceInstances(int DeviceIndex, UsbBulkDevice DevInstance) {
				deviceIndex = DeviceIndex;
				Instance = DevInstance;
			}
		}
		/// <summary>
		/// This is the maximal number or device which can be connected to a PC. We want to know if and
		/// what device is an RENROZO device. For this we need to create an Global device enumeration.
		/// </summary>
		public const int MaxNumDevices = 256;
		/// <summary>
		/// This is our callback function class, based on type UsbBulkNotificationFunc, which is
		/// passed to the DLL. Once there is an device attached or deached, the callback function is called.
		/// </summary>
		static readonly UsbBulkNotificationFunc _OnDeviceNotification = _GetCallBack();
		/// <summary>
		/// We need to lock this, becasue our list handling might bzu have problems.
		/// </summary>
		static private object LockObject;
		/// <summary>
		/// This structure provides an interface to store informations about the ethernum API/Enum object of the devices.
		/// </summary>
		struct UsbBulkDeviceInstance {
			/// <summary>
			/// This is a global device which will enumerate devices based on their ID in this system.
			/// 256 devices are possible. This is more than any PC allows to be in this system.
			/// </summary>
			public bool[] DeviceIdPresent;
			/// <summary>
			/// On our number of opens in the system.
			/// </summary>
			public int[] OpenCnt;
			/// <summary>
			/// AllowedDeviceList mirrors the pairs passed to the native filter. ObjInstances holds
			/// one entry per OnRemove subscription.
			/// </summary>
			public List<UsbIdList> AllowedDeviceList;
			public List<DeviceInstances> ObjInstances;
		}
		/// <summary>
		/// Our global Instance if the USB_Bulk driver.
		/// </summary>
		static UsbBulkDeviceInstance Inst;

		/// <summary>
		/// If we have more than one call to our Objects constructor, we use this one
		/// to ensure that we initialize our global and nonstatic data which is needed only once.
		/// </summary>
		static int IsInited = 0;

		/// <summary>
		/// This evnet is trigered once a devicesetuotif message is reveived by windows. This is used in order to
		/// inform the application when a device is attached or removed.
		/// </summary>
		public static event EventHandler<UsbBulkDeviceEventArgs> OnDeviceNotification;

		/// <summary>
		/// This is simply the number of devices currently in the system.
		/// This covers only the number of RENROZO based devices.
		/// </summary>
		public static int DeviceCount { get; private set; }

		static StringBuilder _DriverCompileDate;

		/// <summary>
		/// This is the obeject instances interface
		/// </summary>
		static EventHandlerList Events = new EventHandlerList();

		/// <summary>
		/// This event is fired for a certain instance of a USB bulk device object only.
		/// </summary>
		public event EventHandler OnRemove {
			add {
				// The entry records deviceId as it is at subscription time, so subscribe after
				// Open. An instance that subscribes before Open is stored with -1 and never
				// matches a removal index.
				lock (LockObject) {
					Inst.ObjInstances.Add(new DeviceInstances(deviceId, this));
				}
				Events.AddHandler(this, value);
			}
			remove {
				// List.Remove finds the entry by struct value equality, so it only matches if
				// deviceId has not changed since the handler was added. Only the first matching
				// entry is removed.
				lock (LockObject) {
					Inst.ObjInstances.Remove(new DeviceInstances(deviceId, this));
				}
				Events.RemoveHandler(this, value);
			}
		}
		#endregion

		#region Private Members
		/// <summary>
		/// Handles the device notifications of the DLL and keeps the device list and DeviceCount up to date.
		/// </summary>
		private static void _OnDevNotification(IntPtr context, UInt32 deviceIndex, UsbBulkDeviceEvent eventOccurred)
		{
			if (eventOccurred == UsbBulkDeviceEvent.Added) {
				lock (LockObject)
                {
                    DeviceCount++;
                }

				// The index from the driver is used directly as an array index. The table has
				// MaxNumDevices slots, 0 to 255, and any other index throws here, inside the
				// native callback.
				Inst.DeviceIdPresent[deviceIndex] = true;
			}
			if (eventOccurred == UsbBulkDeviceEvent.Removed) {
				// On removal the presence flag is cleared before the count is lowered; on arrival
				// the count is raised first.
				Inst.DeviceIdPresent[deviceIndex] = false;
				lock (LockObject) {
					DeviceCount--;
				}
			}

			UsbBulkDeviceEventArgs args = new UsbBulkDeviceEventArgs((int)deviceIndex, eventOccurred);
			// The handler is copied to a local first so an unsubscribe between the null check and
			// the call cannot leave a null to invoke. The sender is null because the event is
			// static.
			EventHandler<UsbBulkDeviceEventArgs> handler = OnDeviceNotification;
			if (handler != null)
				handler(null, args);

			// Per-instance OnRemove handlers run only for removals, and only after the static
			// OnDeviceNotification handlers have returned.
			if (eventOccurred == UsbBulkDeviceEvent.Removed) {
				// finde and inform only the instances of the same device index id
				List<DeviceInstances> specificDevices;
				lock (LockObject) {
					specificDevices = Inst.ObjInstances.FindAll(
					delegate(DeviceInstances d)
					{
						// The int is compared with the uint argument by widening both to long, so an
						// entry stored with -1 never equals any device index.
						if (d.deviceIndex == deviceIndex) {
							return true;
						} else {
							return false;
						}
					}
					);
				}

				// Send notivication to the actual api object instance
				foreach (DeviceInstances d in specificDevices) {
					// EventHandlerList is keyed by the instance itself; the lookup yields null
					// when that instance has no handler left.
					EventHandler handlerInstance = (EventHandler) Events[d.Instance];
					if (handlerInstance != null)
						handlerInstance(d.Instance, new EventArgs());
				}
			}
		}
		#pragma warning restore 1591, 1658 // Enabled: Missing XML comment for publicly visible type or member
		#endregion
		#pragma warning restore 1591 // Enabled: Missing XML comment for publicly visible type or member

		/// <summary>
		/// Read ReadMaxTransferSize
		/// </summary>
		/// <value>
		/// This read only property returns the number of how many
		/// bytes you can read with one call to the driver at one time.
		/// </value>
		/// <exception cref="RenrozoException">
		/// Raised when a fault occurs in the DLL of the driver
		/// </exception>
		public int ReadMaxTransferSize { get { return (int)NativeMethods.GetReadMaxTransferSize(hDevice); } }
		/// <summary>
		/// Read WriteMaxTransferSize
		/// </summary>
		/// <value>
		/// This read only property returns the number of how many
		/// bytes you can write with one call to the driver at one time.
		/// </value>
		/// <exception cref="RenrozoException">
		/// Raised when a fault occurs in the DLL of the driver
		/// </exception>
		public int WriteMaxTransferSize { get { return (int)NativeMethods.GetWriteMaxTransferSize(hDevice); } }

		/// <summary>
		/// Read / write ReadMaxTransferSizeDown
		/// </summary>
		/// <value>
		/// This feature is for advanced users only and should generally not be used.
		/// When transferring a lot of data to the device, you can get a speed improvement
		/// if the goal is to have maximum transmission speed.
		/// In general, you can ignore this function and rely on the DLL to find an optimal
		/// speed considering the OS differences.
		/// If you like to test the limits, you may want to test this function.
		/// </value>
		/// <exception cref="RenrozoException">
		/// Raised when a fault occurs in the DLL of the driver
		/// </exception>
		public int ReadMaxTransferSizeDown {
			get { return (int)NativeMethods.GetReadMaxTransferSizeDown(hDevice); }
			set {
				// A zero return from the driver is failure. The int is cast to uint, so -1 is sent
				// as 4294967295.
				if (NativeMethods.SetReadMaxTransferSizeDown(hDevice, (uint)value) == 0) {
					throw new RenrozoException("ReadMaxTransferSizeDown could not be set");
				}
			}
		}
		/// <summary>
		/// Read / write WriteMaxTransferSizeDown
		/// </summary>
		/// <value>
		/// This feature is for advanced users only and should generally not be used.
		/// When transferring a lot of data to the device, you can get a speed improvement
		/// if the goal is to have maximum transmission speed.
		/// In general, you can ignore this function and rely on the DLL to find an optimal
		/// speed considering the OS differences.
		/// If you like to test the limits, you may want to test this function.
		/// </value>
		/// <exception cref="RenrozoException">
		/// Raised when a fault occurs in the DLL of the driver
		/// </exception>
		public int WriteMaxTransferSizeDown {
			get { return (int)NativeMethods.GetWriteMaxTransferSizeDown(hDevice); }
			set {
				// A zero return is failure, and a negative value wraps through the uint cast in
				// the same way.
				if (NativeMethods.SetWriteMaxTransferSizeDown(hDevice, (uint)value) == 0) {
					throw new RenrozoException("WriteMaxTransferSizeDown could not be set");
				}
			}
		}

		/// <summary>
		/// These hold the last values set through the timeout properties, not values read from the
		/// driver.
		/// </summary>
		int _ReadTimeout;

		int _WriteTimeout;

		/// <summary>
		/// Read / write the time before a read timeout occurs
		/// </summary>
		/// <value>
		/// Sets and gets the time until a timeout occurrs.
		/// </value>
		/// <exception cref="RenrozoException">
		/// Raised when a read timeout occurs in the DLL of the driver
		/// </exception>
		public int ReadTimeout {
			get {
				return _ReadTimeout;
			}
			set {
				// The value is cached only after the native call returns, so an exception there
				// leaves the old cached value. The getter never asks the driver.
				NativeMethods.SetReadTimeout(hDevice, value);
				_ReadTimeout = value;
			}
		}
		/// <summary>
		/// Read / write the time before a write timeout occurs
		/// </summary>
		/// <value>
		/// Sets and gets the time until a timeout occurrs.
		/// </value>
		/// <exception cref="RenrozoException">
		/// Raised when a read timeout occurs in the DLL of the driver
		/// </exception>
		public int WriteTimeout {
			get { return _WriteTimeout; }
			// Here the cached value is updated before the native call. The getter returns only
			// this cached value, which is 0 until it is set.
			set { _WriteTimeout = value; NativeMethods.SetWriteTimeout(hDevice, value); }
		}
		/// <summary>
		/// Gets the time stamp of the enumeration of the device
		/// </summary>
		/// <value>
		/// Retrieves the time stamp whe the device was enumerated in the
		/// operating system
		/// </value>
		/// <exception cref="RenrozoException">
		/// Raised when driver retrieves no valid time stamp
		/// </exception>
		public long DeviceEnumeratedAtTickCount { get { return NativeMethods.GetEnumTickCount(hDevice); } }

		StringBuilder _VendorName;

		StringBuilder _ProductName;

		/// <summary>
		/// Read VendorName
		/// </summary>
		/// <value>
		/// This read only property returns the manufacturer name
		/// as specified in the USB descriptor of the device at enumeration
		/// </value>
		/// <exception cref="RenrozoException">
		/// Raised when an Authentice fault occurs in the DLL/driver interface
		/// </exception>
		public string VendorName {
			get {
				// An empty buffer means the name has not been fetched yet. The first successful
				// call fills it and later reads return the cached text without calling the driver.
				// A failed call returns null and is tried again next time. The buffer is created
				// in Open, so this must not be read before the first Open that finds the device.
				if (_VendorName.Length == 0 && NativeMethods.GetVendorName(hDevice, _VendorName, (uint)_VendorName.Capacity) == 0) {
					return null;
				}
				return _VendorName.ToString();
			}
		}
		/// <summary>
		/// Read ProductName
		/// </summary>
		/// <value>
		/// This read only property returns the product name
		/// as specified in the USB descriptor of the device at enumeration
		/// </value>
		/// <exception cref="RenrozoException">
		/// Raised when an Authentice fault occurs in the DLL/driver interface
		/// </exception>
		public string ProductName {
			get {
				// This uses the same lazy caching as VendorName: empty means not yet fetched, a
				// zero return from the driver gives null, and the buffer exists only after the
				// first Open that finds the device.
				if (_ProductName.Length == 0 && NativeMethods.GetProductName(hDevice, _ProductName, (uint)_ProductName.Capacity) == 0) {
					return null;
				}
				return _ProductName.ToString();
			}
		}
		/// <summary>
		/// Indicates that the device is currently opened and we can write/read data
		/// </summary>
		public Boolean IsOpened { get; private set; }
		/// <summary>
		/// This is the ID of the USB device
		/// </summary>
		public int deviceId { get; private set; }
		/// <summary>
		/// ConfigDescriptor and SerialNo are filled on the first Open of an id. hDevice is 0 whenever the
		/// instance is closed.
		/// </summary>
		byte[] ConfigDescriptor;
		int hDevice;
		StringBuilder SerialNo;
		Boolean Initialized;
		Boolean Disposed;

		/// <summary>
		/// Use this property to get to know if the device
		/// </summary>
		/// <value>
		/// Set mode, we would like to enable for this device.
		/// </value>
		public UsbBulkMode ReadMode {
			get {
				// The driver keeps both flags in one mask, and only the short-read bit is tested
				// here. With mask 3, ReadMode gives ALLOW_SHORT_READ and WriteMode gives
				// ALLOW_SHORT_WRITE.
				if ((NativeMethods.GetMode(hDevice) & ((UInt32)UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_READ)) == ((UInt32)UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_READ))
					return UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_READ;
				return UsbBulkMode.USBBULK_MODE_BIT_DEFAULT;
			}
			set {
				UsbBulkMode readMode;
				if (value == UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_READ) {
					readMode = value;
				} else {
					readMode = UsbBulkMode.USBBULK_MODE_BIT_DEFAULT;
				}
				// The write bit is read back from the driver and OR'ed in so that changing the
				// read mode keeps the write mode. For example, with short write enabled (2),
				// setting short read sends 1 | 2 = 3. Any value other than ALLOW_SHORT_READ clears
				// the read bit.
				NativeMethods.SetMode(hDevice, (UInt32)readMode | (UInt32)WriteMode);
			}
		}

		/// <summary>
		/// Use this property to get to know if the device
		/// </summary>
		/// <value>
		/// Set mode, we would like to enable for this device.
		/// </value>
		public UsbBulkMode WriteMode {
			get {
				if ((NativeMethods.GetMode(hDevice) & ((UInt32)UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_WRITE)) == ((UInt32)UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_WRITE))
					return UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_WRITE;
				return UsbBulkMode.USBBULK_MODE_BIT_DEFAULT;
			}
			set {
				UsbBulkMode writeMode;
				if (value == UsbBulkMode.USBBULK_MODE_BIT_ALLOW_SHORT_WRITE) {
					writeMode = value;
				} else {
					writeMode = UsbBulkMode.USBBULK_MODE_BIT_DEFAULT;
				}
				// The read bit is kept the same way. With short read on (1), setting short write
				// sends 1 | 2 = 3, and any other value clears only the write bit.
				NativeMethods.SetMode(hDevice, (UInt32)ReadMode | (UInt32)writeMode);
			}
		}
		
		#region Constructor & Destructor

			/// <summary>
			/// Destructor
			/// </summary>
		~UsbBulkDevice() {
			// The finalizer passes false, but Dispose(false) still closes the native handle
			// through Close.
			Dispose(false);
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <remarks>
		/// Visual Basic 6 and other Windows software may need this empty constructor for serialization
		/// </remarks>
		public UsbBulkDevice() {
			IsOpened = false;
			deviceId = -1;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="id">ID to open, provided by GetAvailableDeviceList</param>
		public UsbBulkDevice(int id) : this() {
			// The chained constructor sets deviceId to -1 and IsOpened to false before Open(id)
			// runs.
			Open(id);
		}
		#endregion
		
		#region Static helper methods
		#pragma warning disable 1591, 1658 // Disabled: Missing XML comment for publicly visible type or member
		/// <summary>
		/// Creates the callback delegate which is passed to the DLL for device notifications.
		/// </summary>
		private static UsbBulkNotificationFunc _GetCallBack()
		{
			return new UsbBulkNotificationFunc(_OnDevNotification);
		}

		/// <summary>
		/// This static function is used to initialize the DLL and the global device tables.
		/// </summary>
		static UsbBulkDevice() {

			if (IsInited == 0) {
				// The buffer capacity is passed to the driver as the limit for the compile-date
				// text.
				_DriverCompileDate = new StringBuilder(MaxNumDevices);
				Inst = new UsbBulkDeviceInstance();
				// The tables hold MaxNumDevices = 256 entries, indices 0 to 255.
				Inst.DeviceIdPresent = new bool[MaxNumDevices];
				Inst.OpenCnt = new int[MaxNumDevices];
				Inst.AllowedDeviceList = new List<UsbIdList>();
				Inst.ObjInstances = new List<DeviceInstances>();
				// LockObject must exist before Init registers the callback, because every Added or
				// Removed notification locks on it, and lock on a null reference throws
				// ArgumentNullException.
				LockObject = new Object();
				DeviceCount = 0;
                for (int i = 0; i < Inst.OpenCnt.Length; i++) {
                    Inst.OpenCnt[i] = 0;
                    Inst.DeviceIdPresent[i] = false;
                }
                // Init receives the delegate held in the static readonly field, not a new one,
                // because a marshaled function pointer does not keep its delegate alive; the
                // static field keeps it reachable for as long as the driver may call back. Static
                // field initializers run before this constructor body, so the field is already set
                // here.
                NativeMethods.Init(_OnDeviceNotification, IntPtr.Zero);
                // A nonzero return means the driver filled the buffer. Otherwise DriverCompileDate
                // is null.
                if(NativeMethods.GetDriverCompileDate(_DriverCompileDate, (uint)_DriverCompileDate.Capacity) != 0) {
                    DriverCompileDate = _DriverCompileDate.ToString();
                }
                else
                    DriverCompileDate = null;
                IsInited = 1;
			}
		}

		/// <summary>
		/// This method Gets the serial number of a USB bulk dev.
		/// </summary>
		/// <param name="id">ID to open, provided by GetAvailableDeviceList</param>
		/// <returns>
		/// Returns the serial number if the device in string from
		/// </returns>
		[ComVisible(false)]
		public static string GetSerialNo(int id) {
			int hDevice;
			// The capacity of 255 characters is passed to the driver as the buffer limit.
			StringBuilder SerialStr = new StringBuilder(MaxNumDevices - 1);
			hDevice = NativeMethods.Open((UInt32)id);
			// This opens a separate native handle by id, independent of any instance. If reading
			// the serial number fails, the string stays empty and an empty string is returned.
			NativeMethods.GetSN(hDevice, SerialStr, (uint)SerialStr.Capacity);
			if (hDevice != 0) {
				NativeMethods.Close(hDevice); // Close the device again for now.
			}
			return SerialStr.ToString();
		}

		/// <summary>
		/// This function is used to verify if a device is present in the system.
		/// If a device is opened with this id once ever existed and the USB acumulator
		/// got disconnected, this value is false. The OpenCNt is then'll be still be 1 
		/// therfore please ensure that you know what you are doing once you use .Close().
		/// </summary>
		/// <param name="id">ID to check, provided by GetAvailableDeviceList</param>
		/// <returns>
		/// If the device is present, true is returned else false
		/// </returns>
		[ComVisible(false)]
		public static Boolean IsDeviceIdPresent(int id) {
			// The id indexes the presence table directly, so an id outside 0 to 255 throws
			// IndexOutOfRangeException.
			return Inst.DeviceIdPresent[id];
		}

		/// <summary>
		/// This function is obsolete please use AddAllowedDevieItem instead in order to filter for more than
		/// one devices in the connected to the computer.
		/// This function Sets the vendor ID (VID) and product ID (PID) of the USB device.
		/// </summary>
		/// <param name="vendorId">Set vendor ID for the USB device class 
		/// </param>
		/// <param name="productId">Set productId for the USB device class
		/// </param>
		[ComVisible(false)]
		public static void SetUsbId(int vendorId, int productId) {
			// This always throws; the filter is set only through AddAllowedDeviceItem.
			throw new MethodAccessException("This method is obsolete. Please use the method AddAllowedDeviceItem in order to add allow device id pairs");
		}
		/// <summary>
		/// This method adds or inserts an VID/PID pair into the allow list. Once the list is used, only allowed VID and PID devices are allowed.
		/// This function is static and important to add the VID and PID based on a static call before you create any instance of this class. 
		/// </summary>
		/// <param name="vendorId">Set vendor ID for the USB device class
		/// </param>
		/// <param name="productId">Set productId for the USB device class
		/// </param>
		[ComVisible(false)]
		public static void AddAllowedDeviceItem(int vendorId, int productId) {
			// The casts keep the low 16 bits, e.g. 0x12345 becomes 0x2345. Duplicates are stored
			// again, and the native filter gets the same pair.
			UsbIdList id = new UsbIdList((ushort)vendorId, (ushort)productId);
			Inst.AllowedDeviceList.Add(id);
			NativeMethods.AddAllowedDeviceItem((ushort)vendorId, (ushort)productId);
		}
		/// <summary>
		/// This method removes an VID/PID pair from the allow list. Once you do this, no more devices
		/// with this VID/PID pair are allow in the system. This is important if you like to filter for differnt
		/// RENROZO devices with the same instance.
		/// This function is static and important to remove the VID and PID based on a static call before you create any instance of this class. 
		/// </summary>
		/// <param name="vendorId">Set vendor ID for the USB device class
		/// </param>
		/// <param name="productId">Set productId for the USB device class
		/// </param>
		[ComVisible(false)]
		public static void RemoveAllowedDeviceItem(int vendorId, int productId) {
			UsbIdList id = new UsbIdList((ushort)vendorId, (ushort)productId);
			// Contains and Remove compare VendorId and ProductId by value, and Remove drops only
			// the first duplicate. The native removal is called even when the pair is not in the
			// managed list.
			if (Inst.AllowedDeviceList.Contains(id)) {
				Inst.AllowedDeviceList.Remove(id);
			}
			NativeMethods.RemoveAllowedDeviceItem((ushort)vendorId, (ushort)productId);
		}
		/// <summary>
		/// This method returns a list of available devices.
		/// The returned ID can then be used for "open" to connect to the device.
		/// </summary>
		public static List<int> GetAvailableDeviceList() {
			List<int> DevList = new List<int>();
			// IDs are returned in ascending order, and only those flagged present by device
			// notifications are included.
			for (int i = 0; i < Inst.DeviceIdPresent.Length; i++) {
				if (Inst.DeviceIdPresent[i]) {
					DevList.Add(i);
				}
			}
			return DevList;
		}
		public static string DriverCompileDate { get; private set; }
		/// <summary>
		/// The driver's unsigned value is cast to int, so values above int.MaxValue come back
		/// negative.
		/// </summary>
		public static int DriverVersion { get { return (int)NativeMethods.GetDriverVersion(); } }
		public static int DllVersion { get { return (int)NativeMethods.GetVersion(); } }
		/// <summary>
		/// Gets and sets the current open count of this device.
		/// </summary>
		/// <remarks>
		/// This property gets the open count of the selected device
		/// </remarks>
		/// <value>
		/// OpenCount of the selected device to open/close
		/// </value>
		int OpenCnt { set { Inst.OpenCnt[deviceId] = value; } get { return Inst.OpenCnt[deviceId]; } }

		#pragma warning restore 1591, 1658 // Enabled: Missing XML comment for publicly visible type or member
		#endregion

		#region Static helper mehods
		/// <summary>
		/// Returns the serial number of the current device
		/// if device was opened or empty if device was not opened. 
		/// </summary>
		/// <returns>
		/// Returns the serial number as string
		/// </returns>
		public override string ToString() {
			// The serial number is the one read at this instance's first successful Open.
			if (this.IsOpened)
				return SerialNo.ToString();
			else
				return "";
		}

		/// <summary>
		/// This function resets tx an rx pipe. It is to remove the endpoint halt. This function is used for communication
		/// recovery.
		/// </summary>
		public int ResetPipe() {
			return NativeMethods.ResetPipe(hDevice);
		}
		/// <summary>
		/// This function resets the USB device. The device simulates an attach procedure.
		/// </summary>
		public int ResetDevice() {
			return NativeMethods.ResetDevice(hDevice);
		}
		/// <summary>
		/// This function is used to flush the Rx pipe.
		/// </summary>
		public int FlushRx() {
			return NativeMethods.FlushRx(hDevice);
		}
		/// <summary>
		/// This function cancels a read request from the API callers side, if a device is attached.
		/// </summary>
		public void CancelRead() {
			NativeMethods.CancelRead(hDevice);
		}
		/// <summary>
		/// Write then read. Does the same as WriteRead.
		/// </summary>
		public int ReadWrite(IntPtr writeData, int bytesToWrite, IntPtr readData, int bytesToRead) {
			// The arguments are passed in write-then-read order, matching WriteRead, whatever the
			// method name suggests.
			return NativeMethods.WriteRead(hDevice, writeData, bytesToWrite, readData, bytesToRead);
		}
		/// <summary>
		/// Write then read. Does the same as WriteRead.
		/// </summary>
		public int ReadWrite(Byte[] writeData, int bytesToWrite, Byte[] readData, int bytesToRead) {
			return NativeMethods.WriteRead(hDevice, writeData, bytesToWrite, readData, bytesToRead);
		}
		/// <summary>
		/// Write then read. Does the same as WriteRead.
		/// </summary>
		public int ReadWrite(Byte[] writeData, Byte[] readData) {
			// The byte counts are taken from the full array lengths.
			return NativeMethods.WriteRead(hDevice, writeData, writeData.Length, readData, readData.Length);
		}

		/// <summary>
		/// Write then read.
		/// </summary>
		/// <remarks>
		/// Does a write read operation on a single USB-Pipe.
		/// This is a more advanced action. 
		/// The internal process times out after "Timeout" milliseconds.
		/// </remarks>
		/// <param name="writeData">Pointer to the data buffer to be written</param>
		/// <param name="bytesToWrite">Length of the buffer</param>
		/// <param name="readData">Pointer to the buffer to receive the read data</param>
		/// <param name="bytesToRead">Length of buffer to receive the read data</param>
		/// <returns>
		/// Returns the count of written bytes if OK, 0 otherwise
		/// </returns>
		public int WriteRead(IntPtr writeData, int bytesToWrite, IntPtr readData, int bytesToRead) {
			return NativeMethods.WriteRead(hDevice, writeData, bytesToWrite, readData, bytesToRead);
		}

		/// <summary>
		/// Write then read.
		/// </summary>
		/// <remarks>
		/// Does a write read operation on a single USB-Pipe.
		/// This is a more advanced action. 
		/// The internal process times out after "Timeout" milliseconds.
		/// </remarks>
		/// <param name="writeData">Array of bytes to write</param>
		/// <param name="bytesToWrite">Length of the buffer</param>
		/// <param name="readData">Array of bytes to receive the read data</param>
		/// <param name="bytesToRead">Length of buffer to receive the read data</param>
		/// <returns>
		/// Returns the count of written bytes if OK, 0 otherwise
		/// </returns>
		public int WriteRead(Byte[] writeData, int bytesToWrite, Byte[] readData, int bytesToRead) {
			return NativeMethods.WriteRead(hDevice, writeData, bytesToWrite, readData, bytesToRead);
		}
		/// <summary>
		/// Writes a buffer on a single USB-Pipe.
		/// </summary>
		/// <remarks>
		/// Write then read.
		/// Does a write read operation on a single USB-Pipe. This is a more advanced action. The internal process
		/// times out after "Timeout" milliseconds.
		/// </remarks>
		/// <param name="writeData">Array of bytes to write</param>
		/// <param name="readData">Array of bytes to receive the read data</param>
		/// <returns>
		/// Returns the count of written bytes if OK, 0 otherwise
		/// </returns>
		public int WriteRead(Byte[] writeData, Byte[] readData) {
			return NativeMethods.WriteRead(hDevice, writeData, writeData.Length, readData, readData.Length);
		}
		#endregion

		#region File & Stream Read / write functions
		/// <summary>
		/// Releases all resources of this object instance.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			// After an explicit Dispose the finalizer is suppressed, so cleanup does not run a
			// second time.
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Open communication to this object instance
		/// </summary>
		/// <param name="id">Id of USB device, needs to be added with a spexial method before
		/// </param>
		/// <exception cref="RenrozoException">
		/// Raised when device could not be opened
		/// </exception>
		/// <exception cref="IndexOutOfRangeException">
		/// Raised when device ID exceeds the uper limit
		/// </exception>
		public void Open(int id) {
			if (id >= MaxNumDevices) {
				throw new RenrozoException(String.Format("Id is out of range Allowed id are 0 - {0}", MaxNumDevices - 1), new IndexOutOfRangeException());
			}
			// deviceId must be set before Open(), which passes it to the driver and uses it to
			// index OpenCnt. Another id closes the device held so far, and its serial number and
			// config descriptor are read again.
			if (id != deviceId) {
				Close();
				Initialized = false;
			}
			deviceId = id;
			Open();
		}
		/// <summary>
		/// Open communication to this object instance
		/// </summary>
		/// <exception cref="RenrozoException">
		/// The method throws an RenrozoException if device could not be opened.
		/// The Exception.Message contains the source of the problem.
		/// Perform by "_ex.Message;".
		/// </exception>
		/// 
		public void Open() {
			if (!IsOpened) {
				// The id is cast to UInt32 for the driver, so -1 becomes 4294967295.
				hDevice = NativeMethods.Open((UInt32)deviceId);
				// A zero handle means the driver could not open this id, on this or any later
				// Open.
				if (hDevice == 0) {
					string exceptionDesc = string.Format(CultureInfo.CurrentCulture, "Invalid id used, {0} does not exist", deviceId);
					throw new RenrozoException(exceptionDesc);
				}
				// Buffers are allocated, and the serial number and config descriptor fetched, only
				// on the first successful open of this instance. Initialized stays false if any
				// check below throws, so the next Open runs the whole block again.
				if (!Initialized) {
					SerialNo = new StringBuilder(MaxNumDevices - 1);
					_VendorName = new StringBuilder(MaxNumDevices);
					_ProductName = new StringBuilder(MaxNumDevices);
					ConfigDescriptor = new Byte[MaxNumDevices - 1];
					// A zero return from the driver is failure. The handle is closed again, and
					// the throw leaves IsOpened false, so Read and Write keep rejecting this
					// instance.
					if (NativeMethods.GetSN(hDevice, SerialNo, (uint)SerialNo.Capacity) == 0) {
						NativeMethods.Close(hDevice);
						hDevice = 0;
						throw new RenrozoException("The serial number could not be retrieved");
					}
                    if (NativeMethods.GetConfigDescriptor(hDevice, ConfigDescriptor, ConfigDescriptor.Length) == 0) {
						NativeMethods.Close(hDevice);
						hDevice = 0;
						throw new RenrozoException("The config descriptor could not retrieved");
					}
					Initialized = true;
				}
				// OpenCnt is a shared slot indexed by deviceId, so it counts how many instances
				// currently hold this id open. The IsOpened guard above keeps it to one increment
				// per instance.
				this.OpenCnt += 1;
				IsOpened = true;
			}
		}
		/// <summary>
		/// Close communication to this object instance
		/// </summary>
		public void Close() {
			if (IsOpened) {
				NativeMethods.Close(hDevice);
				IsOpened = false;
				// The decrement happens only on an open instance, so repeated Close calls cannot
				// lower the shared count more than once per open.
				this.OpenCnt -= 1;
				// Later native calls through this instance get handle 0 until Open runs again.
				hDevice = 0; // Disable the object anyway.
			}
		}
		/// <summary>
		/// Read method for reading an array of data from the USB device. This is a blocking read. The optional
		/// timeOut parameter can be used to implement a timeout for the read, otherwise the driver default is
		/// used.
		/// </summary>
		/// <param name="data">Array of bytes to receive the read data</param>
		/// <param name="bytesToRead">Number of bytes to read from the device</param>
		/// <returns>
		/// Conut of read data bytes
		/// </returns>
		/// <exception cref="Exception">
		/// It throws an RenrozoException with an reason of the problem
		/// via the .Message feature.
		/// Unexpected error, push a button to quit...
		/// </exception>
		/// 
		public int Read(byte[] data, int bytesToRead) {
			if (!IsOpened) {
				throw new RenrozoException("Read was called before Open()");
			}
			// A timeout of 0 is passed here; the ReadTimed documentation describes 0 as the driver
			// default.
			int bytesRead = NativeMethods.Read(hDevice, data, bytesToRead, 0);
			if (bytesRead < 0) {
				// Negative results are driver error codes. Their magnitude becomes the
				// Win32Exception code, e.g. -5 becomes Win32Exception(5).
				throw new RenrozoException(String.Format("Read failed, error code: {0}", bytesRead), new Win32Exception(-bytesRead));
			}
			return bytesRead;
		}
		/// <summary>
		/// Read method for reading an array of data from the USB device. This is a blocking read. The optional
		/// timeOut parameter can be used to implement a timeout for the read, otherwise the driver default is
		/// used.
		/// </summary>
		/// <param name="data">Array of bytes to receive the read data</param>
		/// <param name="timeOut">
		/// If a timeOut is provided, the specified timeOut value is used for this call instead of
		/// the default value. The timeout value is defaulted to 0.
		/// </param>
		/// <param name="bytesToRead">Number of bytes to read from the device</param>
		/// <exception cref="Exception">
		/// It throws an RenrozoException with an reason of the problem
		/// via the .Message feature.
		/// Unexpected error, push a button to quit...
		/// </exception>
		/// 
		/// <returns>
		/// Conut of read data bytes
		/// </returns>
		public int ReadTimed(byte[] data, int bytesToRead, int timeOut=0) {
			if (!IsOpened) {
				throw new RenrozoException("Read was called before Open()");
			}
			int bytesRead = NativeMethods.Read(hDevice, data, bytesToRead, timeOut);
			if (bytesRead < 0) {
				throw new RenrozoException(String.Format("Read failed, error code: {0}", bytesRead), new Win32Exception(-bytesRead));
			}
			return bytesRead;
		}

		/// <summary>
		/// Read method for reading an array of data from the USB device. This is a blocking read. The optional
		/// timeOut parameter can be used to implement a timeout for the read, otherwise the driver default is
		/// used.
		/// </summary>
		/// <param name="data">Array of bytes to receive the read data</param>
		/// <exception cref="Exception">
		/// It throws an RenrozoException with an reason of the problem
		/// via the .Message feature.
		/// Unexpected error, push a button to quit...
		/// </exception>
		/// 
		/// <returns>
		/// Conut of read data bytes
		/// </returns>
		public int Read(byte[] data) {
			if (!IsOpened) {
				throw new RenrozoException("Read was called before Open()");
			}
			// Unlike Read(byte[], int), this overload returns a negative driver result to the
			// caller instead of throwing. The count is data.Length.
			return NativeMethods.Read(hDevice, data, data.Length, 0);
		}
		/// <summary>
		/// Read method for reading an array of data from the USB device. This is a blocking read. The optional
		/// timeOut parameter can be used to implement a timeout for the read, otherwise the driver default is
		/// used.
		/// </summary>
		/// <param name="data">Array of bytes to receive the read data</param>
		/// <param name="timeOut">
		/// If a timeOut is provided, the specified timeOut value is used for this call instead of
		/// the default value. The timeout value is defaulted to 0.
		/// </param>
		/// <value>
		/// If a timeOut is provided, the specified timeOut value is used for this call instead of
		/// the default value. The timeout value is defaulted to 0.
		/// </value>
		/// <exception cref="Exception">
		/// It throws an RenrozoException with an reason of the problem
		/// via the .Message feature.
		/// Unexpected error, push a button to quit...
		/// </exception>
		/// 
		/// <returns>
		/// Conut of read data bytes
		/// </returns>
		public int ReadTimed(byte[] data, int timeOut = 0) {
			if (!IsOpened) {
				throw new RenrozoException("Read was called before Open()");
			}
			// A negative driver result is returned as is, not thrown.
			return NativeMethods.Read(hDevice, data, data.Length, timeOut);
		}
		/// <summary>
		/// Read method for reading an array of data from the USB device. This is a blocking read. The optional
		/// timeOut parameter can be used to implement a timeout for the read, otherwise the driver default is
		/// used.
		/// </summary>
		/// <param name="data">Array of bytes to receive the read data</param>
		/// <param name="timeOut">
		/// If a timeOut is provided, the specified timeOut value is used for this call instead of
		/// the default value. The timeout value is defaulted to 0.
		/// </param>
		/// <exception cref="Exception">
		/// It throws an RenrozoException with an reason of the problem
		/// via the .Message feature.
		/// Unexpected error, push a button to quit...
		/// </exception>
		/// 
		/// <returns>
		/// Conut of read data bytes
		/// </returns>
		public int Read(IntPtr data, int bytesToRead) {
			if (!IsOpened) {
				throw new RenrozoException("Write was called before Open()");
			}
			// The caller must keep the memory at data valid for bytesToRead bytes for the whole
			// call, since an IntPtr is not pinned by the marshaler. A negative result is returned
			// as is.
			return NativeMethods.Read(hDevice, data, bytesToRead, 0);
		}
		/// <summary>
		/// Read method for reading an array of data from the USB device. This is a blocking read. The optional
		/// timeOut parameter can be used to implement a timeout for the read, otherwise the driver default is
		/// used.
		/// </summary>
		/// <param name="data">Array of bytes to receive the read data</param>
		/// <param name="timeOut">
		/// If a timeOut is provided, the specified timeOut value is used for this call instead of
		/// the default value. The timeout value is defaulted to 0.
		/// </param>
		/// <exception cref="Exception">
		/// It throws an RenrozoException with an reason of the problem
		/// via the .Message feature.
		/// Unexpected error, push a button to quit...
		/// </exception>
		/// 
		/// <returns>
		/// Conut of read data bytes
		/// </returns>
		public int ReadTimed(IntPtr data, int bytesToRead, int timeOut = 0) {
			if (!IsOpened) {
				throw new RenrozoException("Write was called before Open()");
			}
			// The same buffer rule as Read(IntPtr, int) applies, and here the timeout is passed
			// through.
			return NativeMethods.Read(hDevice, data, bytesToRead, timeOut);
		}
		/// <summary>
		/// Write method for writing an array of data to the USB device. This is a blocking write. The optional
		/// timeOut parameter can be used to implement a timeout for the write, otherwise the driver default is
		/// used.
		///</summary>
		/// <remarks>
		/// <para>The API is not designed for asynchronous writes.It is possible that a new write
		/// is initiated while the last one still did not finish.In such a case, you must make sure
		/// that you have a pending write count of 1 or larger in Open() by using SetMaxReadCount().</para>
		/// <para>If a timeout occurs during the write phase, the data to be sent is not processed by
		/// the device and may be lost.In this case, the length of the written data is not available and
		/// 0 is returned.</para>
		/// <para>If performance is an issue with high - frequent, small write operations, use SetMaxWriteCount()
		/// to increase the number of pending writes, so that we can achieve the maximum data throughput.</para>
		/// </remarks>
		/// <param name="data">Array of bytes to receive to write</param>
		/// <exception cref="Exception">
		/// It throws an RenrozoException with an reason of the problem
		/// via the .Message feature.
		/// Unexpected error, push a button to quit...
		/// </exception>
		/// 
		/// <returns>
		/// Conut of written data bytes
		/// </returns>
		public int Write([In] byte[] data) {
			if (!IsOpened) {
				throw new RenrozoException("Read was called before Open()");
			}
			// The driver's result is returned unchanged, with data.Length as the byte count.
			return NativeMethods.Write(hDevice, data, data.Length);
		}
		/// <summary>
		/// Write method for writing an array of data to the USB device. This is a blocking write. The optional
		/// timeOut parameter can be used to implement a timeout for the write, otherwise the driver default is
		/// used.
		///</summary>
		/// <remarks>
		/// <para>The API is not designed for asynchronous writes. It is possible that a new write
		/// is initiated while the last one still did not finish. In such a case, you must make sure
		/// that you have a pending write count of 1 or larger in Open() by using SetMaxReadCount().<br/>
		/// If a timeout occurs during the write phase, the data to be sent is not processed by
		/// the device and may be lost. In this case, the length of the written data is not available and
		/// 0 is returned.<br/>
		/// If performance is an issue with high – frequent, small write operations, use SetMaxWriteCount()
		/// to increase the number of pending writes, so that we can achieve the maximum data throughput.</para>
		/// </remarks>
		/// <param name="data">Array of bytes to receive to write</param>
		/// <param name="bytesToWrite">Number of bytes to write to the device</param>
		/// <exception cref="Exception">
		/// It throws an RenrozoException with an reason of the problem
		/// via the .Message feature.
		/// Unexpected error, push a button to quit...
		/// </exception>
		/// 
		/// <returns>
		/// Conut of written data bytes
		/// </returns>
		public int Write([In] byte[] data, int bytesToWrite) {
			if (!IsOpened) {
				throw new RenrozoException("Write was called before Open()");
			}
			return NativeMethods.Write(hDevice, data, bytesToWrite);
		}

		/// <summary>
		/// The caller owns the memory at data and must keep bytesToWrite bytes valid until the call
		/// returns.
		/// </summary>
		public int Write(IntPtr data, int bytesToWrite)
		{
			if (!IsOpened)
			{
				throw new RenrozoException("Write was called before Open()");
			}
			return NativeMethods.Write(hDevice, data, bytesToWrite);
		}

		#endregion

		#region IDisposable implementation

		/// <summary>
		/// Dispose the USBAccessor object
		/// </summary>
		/// <param name="Disposing">
		/// True when called from Dispose(), false when called from the destructor.
		/// </param>
		protected virtual void Dispose(Boolean Disposing) {
			if (!Disposed) {
				// Close runs before hDevice is zeroed so the driver gets the real handle. On an
				// instance that is not open, Close does nothing.
				Close();
				hDevice = 0;
				Disposed = true;
				// deviceId is unchanged by Close, so this matches an entry added by OnRemove with
				// the same id and instance. Only the first such entry is removed.
				lock (LockObject) {
					Inst.ObjInstances.Remove(new DeviceInstances(deviceId,this));
				}
			}
		}
		#endregion

	}
	/// <summary>
	/// The enum used for UsbBulkDeviceEventArgs
	/// </summary>
	public enum UsbBulkDeviceEvent
	{
		#pragma warning disable 1591, 1658 // Disabled: Missing XML comment for publicly visible type or member
		/// <summary>
		/// The device was added to the system. This may not be confused with OnOpen!
		/// </summary>
		Added = 0,
		/// <summary>
		/// The device was removed. This may not be confused with OnClose!
		/// </summary>
		Removed = 1
		#pragma warning restore 1591, 1658 // Enabled: Missing XML comment for publicly visible type or member
	};

	/// <summary>
	/// The transfer modes that can be enabled for a device.
	/// </summary>
	public enum UsbBulkMode
	{
		/// <summary>
		/// Default mode, no short reads or writes allowed.
		/// </summary>
		USBBULK_MODE_BIT_DEFAULT = 0,
		/// <summary>
		/// Allows a read to return fewer bytes than requested.
		/// </summary>
		USBBULK_MODE_BIT_ALLOW_SHORT_READ = 1,
		/// <summary>
		/// Allows a write to transfer fewer bytes than requested.
		/// </summary>
		USBBULK_MODE_BIT_ALLOW_SHORT_WRITE = 2
	};
}
