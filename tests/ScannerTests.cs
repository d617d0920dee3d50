/*
 * Runs the Scanner assembly's node. Devices writes the devices.txt that the stub's DiscoverDevices
 * reads in full on every inquiry, so each scan sees the file as it is at that frame.
 */
extern alias Scanner;
using System.IO;
using Scanner::VVVV.Nodes;
using VVVV.PluginInterfaces.V1;
using Xunit;

public class ScannerTests : Air
{
	void Devices(params string[] lines) { File.WriteAllLines(Path.Combine(air, "devices.txt"), lines); }

	[Fact]
	public void Scan_outputs_the_devices_in_range()
	{
		Devices("00A0C91E4B2F 5A020C Anna's Phone", "0019E3AB12CD 1A010C Studio Laptop", "F4F5E8001122 240404");
		using (PluginTemplate node = new PluginTemplate())
		{
			PluginHost host = Start(node);
			Frame(host, node, "Default Device Name", "Unknown");
			Frame(host, node, "Do Scan", 1.0);

			Assert.Equal("00A0C91E4B2F | 0019E3AB12CD | F4F5E8001122", host.Output("MAC Address").ToString());
			// The third line has no name, so the stub names that device by its address; the node
			// shows Default Device Name instead.
			Assert.Equal("Anna's Phone | Studio Laptop | Unknown", host.Output("Device Name").ToString());
			Assert.Equal(3, host.Output("Last Seen").SliceCount);
			Assert.Equal("SmartPhone | LaptopComputer | WearableHeadset", host.Output("Device Class").ToString());
			Assert.Equal("Phone | Computer | AudioVideo", host.Output("Major Device Class").ToString());
			// Class 5A020C masked with 0x1FFC gives 0x20C, which is SmartPhone. Shifted right by
			// 13 it gives 0x2D0, which is Network, Capturing, ObjectTransfer and Telephony, listed
			// in flag order.
			Assert.Equal("Network, Capturing, ObjectTransfer, Telephony | Network, Capturing, ObjectTransfer | Rendering, Audio",
				host.Output("Device Services").ToString());
		}
	}

	[Fact]
	public void Scan_rules()
	{
		using (PluginTemplate node = new PluginTemplate())
		{
			PluginHost host = Start(node);
			Devices("7C2F80AA0B01 000540 K");
			Frame(host, node, "Do Scan", 1.0);
			Assert.Equal("K", host.Output("Device Name").ToString());

			// Only exactly 1 scans.
			Devices("00A0C91E4B2F 5A020C Anna's Phone");
			Frame(host, node, "Do Scan", 0.5);
			Assert.Equal("K", host.Output("Device Name").ToString());

			// A scan that finds nobody keeps the previous outputs.
			Devices();
			Frame(host, node, "Do Scan", 0.0);
			Frame(host, node, "Do Scan", 1.0);
			Assert.Equal("7C2F80AA0B01", host.Output("MAC Address").ToString());
			Assert.Equal("K", host.Output("Device Name").ToString());
		}
	}
}
