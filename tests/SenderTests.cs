/*
 * Drives the Sender assembly's node, with a listening Receiver node or the stub's port files as
 * the far end. Send sets the source and address while Do Send is 0, then sets Do Send to 1 and
 * runs frames until Shipment Status changes. The tests cover a delivered file and the reports for
 * no adapter, a missing source file, an address with nobody listening, and a node deleted
 * mid-send.
 */
extern alias Receiver;
extern alias Sender;
using System;
using System.IO;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using Sender::VVVV.Nodes;
using VVVV.PluginInterfaces.V1;
using Xunit;

public class SenderTests : Air
{
	PluginHost Send(PluginTemplate node, PluginHost host, string source, string address)
	{
		Frame(host, node, "Do Send", 0.0);
		Frame(host, node, "Source Location", source);
		Frame(host, node, "Receiver MAC Address", address);
		string before = host.Output("Shipment Status").ToString();
		Frame(host, node, "Do Send", 1.0);
		// Until fails after 250 frames if the status text stays the same, so a send whose result
		// matches the previous status cannot be awaited here.
		Until(() => host.Output("Shipment Status").ToString() != before, host, node);
		return host;
	}

	[Fact]
	public void Do_Send_pushes_the_file_to_the_receiver()
	{
		string saveTo = Directory.CreateDirectory(Path.Combine(air, "in")).FullName, file = Path.Combine(air, "song.mp3");
		File.WriteAllBytes(file, new byte[] { 7, 8, 9 });
		using (Receiver::VVVV.Nodes.PluginTemplate receiver = new Receiver::VVVV.Nodes.PluginTemplate())
		using (PluginTemplate sender = new PluginTemplate())
		{
			PluginHost receiverHost = Listen(receiver, saveTo);

			PluginHost host = Send(sender, Start(sender), file, "00A0C91E4B2F");
			Assert.Equal("File sent: song.mp3", host.Output("Shipment Status").ToString());
			Until(() => receiverHost.Output("Status").ToString() == "receiving", receiverHost, receiver);
			Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes(Path.Combine(saveTo, "song.mp3")));
		}
	}

	[Fact]
	public void Failed_sends_are_reported()
	{
		string file = Path.Combine(air, "song.mp3");
		File.WriteAllText(file, "x");
		using (PluginTemplate node = new PluginTemplate())
		{
			PluginHost host = Start(node);
			// With the variable unset, Air.Folder gives null, so the stub's radio and client
			// report that there is no adapter.
			Environment.SetEnvironmentVariable("BLUETOOTH_AIR", null);
			Frame(host, node, "Do Send", 1.0);
			Assert.Equal("No Bluetooth Adapter found!", host.Output("Shipment Status").ToString());
			Environment.SetEnvironmentVariable("BLUETOOTH_AIR", air);

			Send(node, host, Path.Combine(air, "missing.mp3"), "00A0C91E4B2F");
			Assert.StartsWith("Sending failed: ", host.Output("Shipment Status").ToString());
			Assert.Contains("missing.mp3", host.Output("Shipment Status").ToString());

			// No port file exists for this address, so the stub's GetResponse throws an exception
			// that names it.
			Send(node, host, file, "0019E3AB12CD");
			Assert.StartsWith("Sending failed: ", host.Output("Shipment Status").ToString());
			Assert.Contains("0019E3AB12CD", host.Output("Shipment Status").ToString());

			// A node deleted while the receiver has not yet taken the file stops sending.
			ObexListener deaf = new ObexListener(ObexTransport.Bluetooth);
			deaf.Start();
			Frame(host, node, "Receiver MAC Address", "00A0C91E4B2F");
			Frame(host, node, "Do Send", 0.0);
			Frame(host, node, "Do Send", 1.0);
			Thread.Sleep(200);
			node.Dispose();
			Until(() => host.Output("Shipment Status").ToString().StartsWith("Sending failed: Thread"), host, node);
			deaf.Stop();
		}
	}
}
