// Stand-in for the vvvv host's plugin interface (VVVV.PluginInterfaces.V1): the host is a Windows
// program not rebuilt here. Only what the nodes use.
namespace VVVV.PluginInterfaces.V1
{
	public enum TSliceMode { Single, Dynamic }
	/// <summary>
	/// vvvv's TPinVisibility also has False, OnlyInspector and Hidden; only True is declared here.
	/// </summary>
	public enum TPinVisibility { True }
	/// <summary>
	/// vvvv also has Message, Warning and Error log types; only Debug is declared here.
	/// </summary>
	public enum TLogType { Debug }

	public interface IPluginConfig { }

	public interface IPluginInfo
	{
		string Name { get; set; }
		string Category { get; set; }
		string Version { get; set; }
		string Author { get; set; }
		string Help { get; set; }
		string Tags { get; set; }
		string Credits { get; set; }
		string Bugs { get; set; }
		string Warnings { get; set; }
		string Namespace { get; set; }
		string Class { get; set; }
	}

	public class PluginInfo : IPluginInfo
	{
		public string Name { get; set; }
		public string Category { get; set; }
		public string Version { get; set; }
		public string Author { get; set; }
		public string Help { get; set; }
		public string Tags { get; set; }
		public string Credits { get; set; }
		public string Bugs { get; set; }
		public string Warnings { get; set; }
		public string Namespace { get; set; }
		public string Class { get; set; }
	}

	public interface IPlugin
	{
		void SetPluginHost(IPluginHost Host);
		void Configurate(IPluginConfig Input);
		void Evaluate(int SpreadMax);
		bool AutoEvaluate { get; }
	}

	public interface IPluginHost
	{
		void Log(TLogType Type, string Message);
		void CreateValueInput(string Name, int Dimension, string[] DimensionNames, TSliceMode SliceMode, TPinVisibility Visibility, out IValueIn Pin);
		void CreateStringInput(string Name, TSliceMode SliceMode, TPinVisibility Visibility, out IStringIn Pin);
		void CreateValueOutput(string Name, int Dimension, string[] DimensionNames, TSliceMode SliceMode, TPinVisibility Visibility, out IValueOut Pin);
		void CreateStringOutput(string Name, TSliceMode SliceMode, TPinVisibility Visibility, out IStringOut Pin);
	}

	public interface IValueIn
	{
		bool PinIsChanged { get; }
		void SetSubType(double Min, double Max, double StepSize, double Default, bool IsBang, bool IsToggle, bool IsInteger);
		void GetValue(int Slice, out double Value);
	}

	public interface IStringIn
	{
		bool PinIsChanged { get; }
		void SetSubType(string Default, bool IsFilename);
		void GetString(int Slice, out string Value);
	}

	public interface IValueOut
	{
		void SetSubType(double Min, double Max, double StepSize, double Default, bool IsBang, bool IsToggle, bool IsInteger);
		void SetValue(int Slice, double Value);
	}

	public interface IStringOut
	{
		int SliceCount { get; set; }
		void SetSubType(string Default, bool IsFilename);
		void SetString(int Slice, string Value);
	}
}
