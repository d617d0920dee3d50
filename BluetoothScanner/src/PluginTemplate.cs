using System;
using System.Diagnostics;

using VVVV.PluginInterfaces.V1;

using InTheHand.Net;
using InTheHand.Net.Sockets;

namespace VVVV.Nodes
{
    public class PluginTemplate : IPlugin, IDisposable
    {
    	#region Fields
    	private IPluginHost FHost;
    	private IValueIn scanValInp;
    	private IStringIn defStrInp;
    	private IStringOut macStrOut;
    	private IStringOut devStrOut;
    	private IStringOut lastStrOut;
    	private IStringOut classStrOut;
    	private IStringOut majClassStrOut;
    	private IStringOut servStrOut;
    	#endregion fields & pins


    	#region Constructor/Destructor
    	public PluginTemplate() { }

    	private bool FDisposed = false;
    	
    	/// <summary>
    	/// dispose the plugin
    	/// </summary>
    
    	public void Dispose()
    	{
    		Dispose(true);
    		GC.SuppressFinalize(this);
    	}

    	/// <summary>
    	/// clean-up
    	/// </summary>
    	
    	protected virtual void Dispose(bool disposing) 
    	{
    		// Guards against logging twice when both Dispose and the finalizer run.
    		if (!FDisposed)
    		{
    			if (disposing) 
    				{	
    				}
    			
    			FHost.Log(TLogType.Debug,"Bluetooth pluging is being deleted");
    		}
    		
    		FDisposed = true;
    	}
    	
    	/// <summary>
    	/// finalizer
    	/// </summary>
    	
    	~PluginTemplate()
    	{
    		// False because the finalizer must not touch other managed objects.
    		Dispose(false);
    	}
    	#endregion

    		
    	// info
    	#region PluginInfo
    	/// <summary>
    	/// get the plugin information
    	/// </summary>
    	
    	private static IPluginInfo FPluginInfo;
    	public static IPluginInfo PluginInfo
    	{
    		get 
    		{
    			if (FPluginInfo == null)
    			{
    				FPluginInfo = new PluginInfo();
    				
    				#region Properties
    				FPluginInfo.Name = "Bluetooth Scanner";
    				FPluginInfo.Category = "Network";
    				FPluginInfo.Version = "Basic";
    				
    				// leave below as is
    				System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
    				// Frame 0 is this getter, so the namespace and class come from the declaring
    				// type, VVVV.Nodes and PluginTemplate.
    				System.Diagnostics.StackFrame sf = st.GetFrame(0);
    				System.Reflection.MethodBase method = sf.GetMethod();
    				FPluginInfo.Namespace = method.DeclaringType.Namespace;
    				FPluginInfo.Class = method.DeclaringType.Name;
    				// end 
    				#endregion
    				
    				#region Documentation
    				FPluginInfo.Help = "Offers basic functionality for searching Bluetooth devices.";
    				FPluginInfo.Bugs = "";
    				FPluginInfo.Credits = "32feet.net";
    				FPluginInfo.Warnings = "";
    				FPluginInfo.Author = "Jane Roe";
    				FPluginInfo.Tags = "";
    				#endregion
    			}
    			return FPluginInfo;
    		}
    	}
	
    	/// <summary>
    	/// does not use auto evaluate
    	/// </summary>
	
    	public bool AutoEvaluate
    	{
    		// False, so the host evaluates the node only when its outputs are needed.
    		get {return false;}
    	}
    	#endregion

    	#region SetPluginHost
    	public void SetPluginHost(IPluginHost Host)
    	{
    		FHost = Host;
    		// create inputs and outputs here
			#region Pins
			// value pin for scanning
			FHost.CreateValueInput("Do Scan", 1, null, TSliceMode.Dynamic, TPinVisibility.True, out scanValInp);
			// Range 0 to 1 with default 0, so the node starts without scanning.
			scanValInp.SetSubType(0, 1, 0, 0, false, false, false);
			// string pin for some default device name, e. g. because it is the same for iPads we need
			FHost.CreateStringInput("Default Device Name", TSliceMode.Dynamic, TPinVisibility.True, out defStrInp);
			// Used as the name for devices whose name matches their address prefix.
			defStrInp.SetSubType("default", false);
			// string outputs for device properties
			FHost.CreateStringOutput("MAC Address", TSliceMode.Dynamic, TPinVisibility.True, out macStrOut);
			macStrOut.SetSubType("", false);
			FHost.CreateStringOutput("Device Name", TSliceMode.Dynamic, TPinVisibility.True, out devStrOut);
			devStrOut.SetSubType("", false);
			FHost.CreateStringOutput("Last Seen", TSliceMode.Dynamic, TPinVisibility.True, out lastStrOut);
			lastStrOut.SetSubType("", false);
			FHost.CreateStringOutput("Device Class", TSliceMode.Dynamic, TPinVisibility.True, out classStrOut);
			classStrOut.SetSubType("", false);
			FHost.CreateStringOutput("Major Device Class", TSliceMode.Dynamic, TPinVisibility.True, out majClassStrOut);
			majClassStrOut.SetSubType("", false);
			FHost.CreateStringOutput("Device Services", TSliceMode.Dynamic, TPinVisibility.True, out servStrOut);
			servStrOut.SetSubType("", false);

			#endregion pins
    	}
    	#endregion
    	
    	#region Configurate
    	public void Configurate(IPluginConfig Input)
    	{
    		// nothing to configure in this plugin
    		// only used in conjunction with IPluginConfig
    	}
    	#endregion
	
    	#region Evaluate    	
		public void Evaluate(int SpreadMax)
		{
			// Scanning happens only on a change of the pin, so holding it at 1 does not rescan.
			if (scanValInp.PinIsChanged)
			{
				// get do scan value, if scanning finished start next step
				double scanVal;
				// Only slice 0 is read, however many slices are connected.
				scanValInp.GetValue(0,out scanVal);
				// borrows code from 32feet.net sample in Windoews.Forms
				BluetoothClient client = new BluetoothClient();
				// Exact comparison, so only a value of exactly 1 starts a scan; any other value
				// takes the close branch.
				if (scanVal == 1)
				{
					// Discovery runs synchronously, so this Evaluate call waits until the inquiry
					// finishes.
					BluetoothDeviceInfo[] devices = client.DiscoverDevices();
					client.Close();
					// create some info containers
					string[] ids = new string[devices.Length];
		            string[] names = new string[devices.Length];
		            string[] lasts = new string[devices.Length];
		            string[] classes = new string[devices.Length];
		            string[] majclasses = new string[devices.Length];
		            string[] serv = new string[devices.Length];
		            // get default device string
					string defaultDevice;
					// Read once per scan and used for every replaced name.
					defStrInp.GetString(0, out defaultDevice);
					// With no devices found, slice counts and strings keep the previous scan's
					// results.
					if(devices.Length >= 1)
					{
						for (int i = 0; i < devices.Length; i++)
			            {
			            	// this is not beautiful, but iPad won't talk to us anyway
			            	// so we replace the device name with user input instead of
			            	// iPad's iPad, which is not useful
			            	string deviceName = devices[i].DeviceName;
			            	// Length >= 2 keeps Substring from throwing on short names. A name is
			            	// swapped for the default when its first two characters match the
			            	// first two of the address text, e.g. a name starting "00" on an
			            	// address starting "00".
			            	if(deviceName != null && deviceName.Length >= 2 && devices[i].DeviceAddress.ToString().Substring(0, 2).Equals(deviceName.Substring(0, 2)))
			            	{
			            		names[i] = defaultDevice;
			            	}
			            	else
			            	{
			            		// Kept as reported, which may be null or shorter than two
			            		// characters.
			            		names[i] = devices[i].DeviceName;
			            	}
			                ids[i] = devices[i].DeviceAddress.ToString();
			                lasts[i] = devices[i].LastSeen.ToString();
			                classes[i] = devices[i].ClassOfDevice.Device.ToString();
			                majclasses[i] = devices[i].ClassOfDevice.MajorDevice.ToString();
			                serv[i] = devices[i].ClassOfDevice.Service.ToString();
			            }
			            // update VVVV's spread counts
			            macStrOut.SliceCount = devices.Length;
			            devStrOut.SliceCount = devices.Length;
			            lastStrOut.SliceCount = devices.Length;
			            classStrOut.SliceCount = devices.Length;
			            majClassStrOut.SliceCount = devices.Length;
			            servStrOut.SliceCount = devices.Length;
			            // write output strings corresponding to spread position
			            for (int i = 0; i < devices.Length; i++)
			            {
			            	macStrOut.SetString(i, ids[i]);
			            	devStrOut.SetString(i, names[i]);
			            	lastStrOut.SetString(i, lasts[i]);
			            	classStrOut.SetString(i, classes[i]);
			            	majClassStrOut.SetString(i, majclasses[i]);
			            	servStrOut.SetString(i, serv[i]);
			            }
					}
		        }
				else
				{
					// Any value other than 1 closes the client created just above.
					client.Close();
				}
			}
		}
		#endregion
	}
}
