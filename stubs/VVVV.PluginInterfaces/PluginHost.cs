// Stand-in for the vvvv host's own part: makes pins holding slices and runs a node's frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VVVV.PluginInterfaces.V1
{
	public class Pin : IValueIn, IValueOut, IStringIn, IStringOut
	{
		public readonly string Name;
		public bool IsValue { get { return def is double; } }
		object def;
		readonly List<object> slices = new List<object>();
		internal bool Changed = true;

		internal Pin(string name, object def) { Name = name; this.def = def; Set(def); }

		public bool PinIsChanged { get { return Changed; } }

		// Sets slice 0, as the host does when a patch gives the pin a new value.
		public void Set(object value)
		{
			lock (slices) { slices.Clear(); slices.Add(value); }
			Changed = true;
		}

		public int SliceCount
		{
			get { lock (slices) return slices.Count; }
			set
			{
				lock (slices)
				{
					if (value < slices.Count) slices.RemoveRange(value, slices.Count - value);
					while (slices.Count < value) slices.Add(def);
				}
			}
		}

		public void SetSubType(double Min, double Max, double StepSize, double Default, bool IsBang, bool IsToggle, bool IsInteger) { def = Default; Set(Default); }
		public void SetSubType(string Default, bool IsFilename) { def = Default; Set(Default); }

		public void GetValue(int Slice, out double Value) { lock (slices) Value = Convert.ToDouble(slices[Slice % slices.Count], CultureInfo.InvariantCulture); }
		public void GetString(int Slice, out string Value) { lock (slices) Value = (string)slices[Slice % slices.Count]; }
		public void SetValue(int Slice, double Value) { lock (slices) slices[Slice] = Value; }
		public void SetString(int Slice, string Value) { lock (slices) slices[Slice] = Value; }

		// The slices as the host shows them: "slice0 | slice1 | ...".
		public override string ToString()
		{
			lock (slices) return string.Join(" | ", slices.Select(s => Convert.ToString(s, CultureInfo.InvariantCulture)));
		}
	}

	public class PluginHost : IPluginHost
	{
		public readonly List<Pin> Inputs = new List<Pin>(), Outputs = new List<Pin>();

		public Pin Input(string name) { return Inputs.Find(p => p.Name == name); }
		public Pin Output(string name) { return Outputs.Find(p => p.Name == name); }

		// One frame: the node sees which inputs changed since its last frame.
		public void Evaluate(IPlugin node)
		{
			try { node.Evaluate(Inputs.Max(p => p.SliceCount)); }
			finally { foreach (Pin p in Inputs) p.Changed = false; }
		}

		/// <summary>
		/// Messages go to standard output here, prefixed with the log type; vvvv itself shows them
		/// in its TTY renderer.
		/// </summary>
		public void Log(TLogType Type, string Message) { Console.WriteLine(Type + ": " + Message); }

		Pin Add(List<Pin> pins, string name, object def)
		{
			Pin pin = new Pin(name, def);
			pins.Add(pin);
			return pin;
		}

		public void CreateValueInput(string Name, int Dimension, string[] DimensionNames, TSliceMode SliceMode, TPinVisibility Visibility, out IValueIn Pin) { Pin = Add(Inputs, Name, 0.0); }
		public void CreateStringInput(string Name, TSliceMode SliceMode, TPinVisibility Visibility, out IStringIn Pin) { Pin = Add(Inputs, Name, ""); }
		public void CreateValueOutput(string Name, int Dimension, string[] DimensionNames, TSliceMode SliceMode, TPinVisibility Visibility, out IValueOut Pin) { Pin = Add(Outputs, Name, 0.0); }
		public void CreateStringOutput(string Name, TSliceMode SliceMode, TPinVisibility Visibility, out IStringOut Pin) { Pin = Add(Outputs, Name, ""); }
	}
}
