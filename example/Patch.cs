// The start: plays the vvvv host's part for one node. Loads the plugin dll given as argument, runs
// frames about 20 ms apart, sets input pins from lines "Pin Name=value" on standard input and prints
// each output pin whose slices changed. At the end of input the node is deleted.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using VVVV.PluginInterfaces.V1;

static class Patch
{
	static int Main(string[] args)
	{
		Type type = Assembly.LoadFrom(args[0]).GetExportedTypes().First(t => typeof(IPlugin).IsAssignableFrom(t));
		IPluginInfo info = (IPluginInfo)type.GetProperty("PluginInfo").GetValue(null);
		Console.WriteLine(info.Name + " (" + info.Category + " " + info.Version + ")");
		IPlugin node = (IPlugin)Activator.CreateInstance(type);
		PluginHost host = new PluginHost();
		node.SetPluginHost(host);

		BlockingCollection<string> lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			string read;
			while ((read = Console.ReadLine()) != null) lines.Add(read);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		Dictionary<Pin, string> shown = new Dictionary<Pin, string>();
		while (!lines.IsCompleted)
		{
			string line;
			while (lines.TryTake(out line)) Set(host, line);
			try { host.Evaluate(node); }
			catch (Exception e) { Console.WriteLine(e.GetType().Name + ": " + e.Message); }
			foreach (Pin pin in host.Outputs)
			{
				string text = pin.ToString(), old;
				if (shown.TryGetValue(pin, out old) && old == text) continue;
				shown[pin] = text;
				Console.WriteLine(pin.Name + ": " + text);
			}
			Thread.Sleep(20);
		}
		((IDisposable)node).Dispose();
		return 0;
	}

	static void Set(PluginHost host, string line)
	{
		int equals = line.IndexOf('=');
		Pin pin = equals < 0 ? null : host.Input(line.Substring(0, equals));
		string text = line.Substring(equals + 1);
		double number;
		if (pin == null) Console.WriteLine("No such input pin: " + line);
		else if (!pin.IsValue) pin.Set(text);
		else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) pin.Set(number);
		else Console.WriteLine("Not a number: " + line);
	}
}
