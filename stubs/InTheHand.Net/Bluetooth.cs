// Stand-in for 32feet.NET 2.x and the Bluetooth radio, which is a device not on this machine.
// The folder named by BLUETOOTH_AIR stands for the radio's surroundings: devices.txt lists the
// devices in range, and each listening OBEX receiver leaves its loopback port in <address>.obex.
// Unset, or no such folder: there is no adapter.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net
{
	static class Air
	{
		internal static string Folder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("BLUETOOTH_AIR");
				return dir != null && Directory.Exists(dir) ? dir : null;
			}
		}

		internal static string Check()
		{
			string dir = Folder;
			if (dir == null) throw new PlatformNotSupportedException("No Bluetooth adapter found");
			return dir;
		}

		internal static BluetoothAddress Own
		{
			get { return BluetoothAddress.Parse(Environment.GetEnvironmentVariable("BLUETOOTH_ADDRESS") ?? "000000000000"); }
		}

		internal static string ObexFile(BluetoothAddress device) { return Path.Combine(Check(), device + ".obex"); }
	}

	public class BluetoothAddress
	{
		readonly long address;

		BluetoothAddress(long address) { this.address = address; }

		public static BluetoothAddress Parse(string text) { return new BluetoothAddress(long.Parse(text, NumberStyles.HexNumber)); }

		public override string ToString() { return address.ToString("X12"); }
	}
}

namespace InTheHand.Net.Bluetooth
{
	public enum RadioMode { PowerOff, Connectable, Discoverable }

	public class BluetoothRadio
	{
		static RadioMode mode = RadioMode.PowerOff;

		public static bool IsSupported { get { return Air.Folder != null; } }

		public static BluetoothRadio PrimaryRadio { get { return IsSupported ? new BluetoothRadio() : null; } }

		public RadioMode Mode { get { return mode; } set { mode = value; } }
	}

	// Major and minor device classes, by the Bluetooth assigned numbers (bits 2 to 12 of the class).
	public enum DeviceClass
	{
		Miscellaneous = 0,
		Computer = 0x100, DesktopComputer = 0x104, LaptopComputer = 0x10C,
		Phone = 0x200, CellPhone = 0x204, SmartPhone = 0x20C,
		AccessPoint = 0x300,
		AudioVideo = 0x400, WearableHeadset = 0x404,
		Peripheral = 0x500, Keyboard = 0x540,
		Imaging = 0x600, Wearable = 0x700, Toy = 0x800, Health = 0x900,
		Uncategorized = 0x1F00
	}

	// Service classes, bits 13 to 23 of the class.
	[Flags]
	public enum ServiceClass
	{
		None = 0, LimitedDiscoverableMode = 0x1, Positioning = 0x8, Network = 0x10, Rendering = 0x20,
		Capturing = 0x40, ObjectTransfer = 0x80, Audio = 0x100, Telephony = 0x200, Information = 0x400
	}

	public class ClassOfDevice
	{
		readonly int cod;

		internal ClassOfDevice(int cod) { this.cod = cod; }

		public DeviceClass Device { get { return (DeviceClass)(cod & 0x1FFC); } }
		public DeviceClass MajorDevice { get { return (DeviceClass)(cod & 0x1F00); } }
		public ServiceClass Service { get { return (ServiceClass)(cod >> 13); } }
	}
}

namespace InTheHand.Net.Sockets
{
	public class BluetoothClient
	{
		public BluetoothClient() { Air.Check(); }

		// One inquiry: every device listed in devices.txt answers it.
		public BluetoothDeviceInfo[] DiscoverDevices()
		{
			string list = Path.Combine(Air.Check(), "devices.txt");
			DateTime now = DateTime.Now;
			return (File.Exists(list) ? File.ReadAllLines(list) : new string[0])
				.Where(line => line.Trim().Length > 0).Select(line => new BluetoothDeviceInfo(line, now)).ToArray();
		}

		public void Close() { }
	}

	public class BluetoothDeviceInfo
	{
		// A line of devices.txt: ADDRESS CLASS NAME, the name being the rest of the line.
		internal BluetoothDeviceInfo(string line, DateTime seen)
		{
			string[] fields = line.Trim().Split(new[] { ' ' }, 3);
			DeviceAddress = BluetoothAddress.Parse(fields[0]);
			ClassOfDevice = new ClassOfDevice(int.Parse(fields[1], NumberStyles.HexNumber));
			DeviceName = fields.Length > 2 ? fields[2] : DeviceAddress.ToString();
			LastSeen = seen;
		}

		public BluetoothAddress DeviceAddress { get; }
		public string DeviceName { get; }
		public ClassOfDevice ClassOfDevice { get; }
		public DateTime LastSeen { get; }
	}
}
