using System;
using System.IO;
using System.Threading;
using VVVV.PluginInterfaces.V1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test gets its own radio surroundings (BLUETOOTH_AIR), so the tests run one after another.
public abstract class Air : IDisposable
{
	protected readonly string air = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

	protected Air()
	{
		Environment.SetEnvironmentVariable("BLUETOOTH_AIR", air);
		Environment.SetEnvironmentVariable("BLUETOOTH_ADDRESS", "00A0C91E4B2F");
	}

	public void Dispose() { Directory.Delete(air, true); }

	// The node as the host joins it, after its first frame.
	protected static PluginHost Start(IPlugin node)
	{
		PluginHost host = new PluginHost();
		node.SetPluginHost(host);
		host.Evaluate(node);
		return host;
	}

	// A Receiver node listening, saving to the folder saveTo.
	protected static PluginHost Listen(IPlugin node, string saveTo)
	{
		PluginHost host = Start(node);
		Frame(host, node, "Save To", saveTo + "/");
		Frame(host, node, "Do Listen", 1.0);
		Assert.Equal("listening", host.Output("Status").ToString());
		return host;
	}

	protected static void Frame(PluginHost host, IPlugin node, string pin, object value)
	{
		host.Input(pin).Set(value);
		host.Evaluate(node);
	}

	// Runs frames until done holds, for five seconds at the most.
	protected static void Until(Func<bool> done, PluginHost host, IPlugin node)
	{
		for (int i = 0; i < 250 && !done(); i++)
		{
			Thread.Sleep(20);
			host.Evaluate(node);
		}
		Assert.True(done());
	}
}
