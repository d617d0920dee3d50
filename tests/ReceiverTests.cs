/*
 * Runs the Receiver assembly's node on the stubbed host and radio. Listen makes the node listen at
 * 00A0C91E4B2F, Push plays a remote device sending over the stub's loopback OBEX, and frames run
 * until Status reads receiving. The extern alias tells this PluginTemplate apart from the Sender
 * and Scanner nodes of the same name.
 */
extern alias Receiver;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using InTheHand.Net;
using Receiver::VVVV.Nodes;
using VVVV.PluginInterfaces.V1;
using Xunit;

public class ReceiverTests : Air
{
	// The remote device's push, by the radio's sending end; it fails when nobody takes it in five seconds.
	static void Push(string address, string name, string file)
	{
		ObexWebRequest request = new ObexWebRequest(new Uri("obex://" + address + "/" + name));
		request.ReadFile(file);
		// GetResponse blocks until the listener answers its one byte, so it runs as a task that
		// the five-second wait can give up on.
		Task<ObexWebResponse> push = Task.Run(() => request.GetResponse());
		Assert.True(push.Wait(5000));
		push.Result.Close();
	}

	[Fact]
	public void Pushed_file_is_saved_and_reported()
	{
		string saveTo = Directory.CreateDirectory(Path.Combine(air, "in")).FullName, file = Path.Combine(air, "photo.jpg");
		File.WriteAllBytes(file, new byte[] { 0, 1, 2, 255 });
		using (PluginTemplate node = new PluginTemplate())
		{
			PluginHost host = Listen(node, saveTo);
			// Listen has already named the port file after 00A0C91E4B2F, so changing the address
			// now makes the push carry 0019E3AB12CD as the sender address.
			Environment.SetEnvironmentVariable("BLUETOOTH_ADDRESS", "0019E3AB12CD");
			Push("00A0C91E4B2F", "photo.jpg", file);

			Until(() => host.Output("Status").ToString() == "receiving", host, node);
			Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(Path.Combine(saveTo, "photo.jpg")));
			Assert.Equal(saveTo + "/photo.jpg", host.Output("Filename").ToString());
			Assert.Equal("0019E3AB12CD", host.Output("Sender Address").ToString());
			Assert.Equal("1", host.Output("Received").ToString());
			// Received is 1 for a single frame only.
			host.Evaluate(node);
			Assert.Equal("0", host.Output("Received").ToString());
		}
	}

	[Fact]
	public void Nameless_push_or_no_such_folder_saves_nothing_and_Do_Listen_0_sleeps()
	{
		string saveTo = Directory.CreateDirectory(Path.Combine(air, "in")).FullName, file = Path.Combine(air, "a.txt");
		File.WriteAllText(file, "a");
		using (PluginTemplate node = new PluginTemplate())
		{
			PluginHost host = Listen(node, saveTo);
			Frame(host, node, "Save To", Path.Combine(air, "missing") + "/");
			Push("00A0C91E4B2F", "a.txt", file);
			Push("00A0C91E4B2F", "", file);
			Frame(host, node, "Save To", saveTo + "/");
			Push("00A0C91E4B2F", "a.txt", file);
			Until(() => host.Output("Status").ToString() == "receiving", host, node);
			Assert.Equal(new[] { Path.Combine(saveTo, "a.txt") }, Directory.GetFiles(saveTo));

			// The host goes on running: no exception leaves the node's thread.
			Exception crash = null;
			UnhandledExceptionEventHandler onCrash = (sender, e) => crash = (Exception)e.ExceptionObject;
			AppDomain.CurrentDomain.UnhandledException += onCrash;
			// Stopping a TcpListener makes a pending AcceptTcpClient throw, which is why the
			// handler watches for escaping exceptions for the next 100 ms.
			Frame(host, node, "Do Listen", 0.0);
			Thread.Sleep(100);
			AppDomain.CurrentDomain.UnhandledException -= onCrash;
			Assert.Null(crash);
			Assert.Equal("sleeping", host.Output("Status").ToString());
			// Stop deleted the port file, so GetResponse throws WebException before connecting.
			Assert.ThrowsAny<Exception>(() => Push("00A0C91E4B2F", "a.txt", file));
		}
	}

	[Fact]
	public void Receiver_that_never_listened_runs_and_is_deleted()
	{
		PluginTemplate node = new PluginTemplate();
		PluginHost host = Start(node);
		Assert.Equal("sleeping", host.Output("Status").ToString());
		node.Dispose();
	}
}
