/*
 * A vvvv node that sends one file to a Bluetooth device over OBEX. SetPluginHost creates the path,
 * MAC address and trigger input pins plus a status output pin. When the trigger pin changes to
 * exactly 1, Evaluate copies the path and MAC into fields and starts runThread, which uploads the
 * file and writes the result to the status pin. Changing the trigger to any other value aborts the
 * running thread.
 */
using System;
using InTheHand;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using VVVV.PluginInterfaces.V1;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace VVVV.Nodes
{
	
	public class PluginTemplate : IPlugin, IDisposable
	{
		private IPluginHost FHost;
		private IStringIn srcFPTHStrInp;
		private IStringIn dstMACStrInp;
		private IValueIn sendValInp;
		private IStringOut msgStrOut;

		/// <summary>
		/// Holds only the most recently started send; Evaluate and Dispose abort this one.
		/// </summary>
		private Thread thread;
		/// <summary>
		/// Filled on the evaluating thread just before the send thread starts, then read by
		/// runThread.
		/// </summary>
		private string srcPath;
		private string dstMAC;
		
		private static IPluginInfo FPluginInfo;
		private bool FDisposed = false;
		
		public PluginTemplate()
		{
		}
		
		#region Dispose
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls log only once.
			if (!FDisposed)
			{
				if (disposing)
				{
					if (this.thread != null)
						this.thread.Abort();
				}
				
				FHost.Log(TLogType.Debug, "Bluetooth pluging is being deleted");
			}
			FDisposed = true;
		}
		
		~PluginTemplate()
		{
			Dispose(false);
		}
		#endregion
		
		#region PluginInfo
		public static IPluginInfo PluginInfo
		{
			get
			{
				// Static, so it is built once and shared by every instance.
				if (FPluginInfo == null)
				{
					// fill out nodes info
					FPluginInfo = new PluginInfo();
					FPluginInfo.Name = "Bluetooth Sender";
					FPluginInfo.Category = "Network";
					FPluginInfo.Version = "OBEX";
					FPluginInfo.Author = "Alex Example";
					FPluginInfo.Help = "Offers basic functionality for sending objects via OBEX protocol to Bluetooth nodes.";
					FPluginInfo.Tags = "";
					FPluginInfo.Credits = "32feet.net";
					FPluginInfo.Bugs = "";
					FPluginInfo.Warnings = "";
					
					//leave below as is
					System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
					// Frame 0 is this getter, so its declaring type gives this class's own
					// namespace and name.
					System.Diagnostics.StackFrame sf = st.GetFrame(0);
					System.Reflection.MethodBase method = sf.GetMethod();
					FPluginInfo.Namespace = method.DeclaringType.Namespace;
					FPluginInfo.Class = method.DeclaringType.Name;
				}
				return FPluginInfo;
			}
		}
		#endregion
		
		public bool AutoEvaluate
		{
			//return true here, if calculation does not depend on Time
			//and false, if calculation does depend on Time
			get {return false;}
		}
		
		public void SetPluginHost(IPluginHost Host)
		{
			//assign host reference
			FHost = Host;

			FHost.CreateStringInput("Source Location", TSliceMode.Single, TPinVisibility.True, out this.srcFPTHStrInp);
			this.srcFPTHStrInp.SetSubType("default", false);

			FHost.CreateStringInput("Receiver MAC Address", TSliceMode.Single, TPinVisibility.True, out this.dstMACStrInp);
			this.dstMACStrInp.SetSubType("default", false);

			FHost.CreateValueInput("Do Send", 1, null, TSliceMode.Single, TPinVisibility.True, out this.sendValInp);
			sendValInp.SetSubType(0, 1, 0, 0, false, false, false);

			FHost.CreateStringOutput("Shipment Status", TSliceMode.Single, TPinVisibility.True, out this.msgStrOut);
			this.msgStrOut.SetSubType("", false);

		}

		
		public void Configurate(IPluginConfig Input)
		{
			//nothing to configure in this plugin
			//only used in conjunction with inputs of type cmpdConfigurate
		}
		
		
		public void Evaluate(int SpreadMax)
		{
			double val;
			
			// Acting only on a change means holding the trigger at 1 does not resend every frame.
			if (this.sendValInp.PinIsChanged) {
				this.sendValInp.GetValue(0, out val);
				// Exact comparison: 1 starts a send, and 0 or any other value aborts.
				if (val == 1) {
					// Check if Bluetooth Adapter is active...
					if (!BluetoothRadio.IsSupported) {
						this.msgStrOut.SetString(0, "No Bluetooth Adapter found!");
					} else {
						// A powered-off radio is switched on as discoverable before sending.
						if (BluetoothRadio.PrimaryRadio.Mode == RadioMode.PowerOff)
							BluetoothRadio.PrimaryRadio.Mode = RadioMode.Discoverable;

						this.srcFPTHStrInp.GetString(0, out this.srcPath);
						this.dstMACStrInp.GetString(0, out this.dstMAC);

						// Each new trigger starts a new thread and overwrites the reference to the
						// previous one.
						this.thread = new Thread(new ThreadStart(this.runThread));
						this.thread.Start();

					}


				} else {
					if (this.thread != null)
						this.thread.Abort();
				}
			}

		}


		private void runThread() {
			string fileNm = Path.GetFileName(this.srcPath);

			try {
				ObexWebRequest request = new ObexWebRequest(new Uri("obex://" + this.dstMAC + "/" + fileNm));
				request.ReadFile(this.srcPath);
				// GetResponse blocks until the transfer finishes or fails, so it runs on this
				// thread rather than in Evaluate.
				ObexWebResponse response = (ObexWebResponse)request.GetResponse();
				response.Close();

				this.msgStrOut.SetString(0, "File sent: "+fileNm);
			} catch (Exception e) {
				// No such source file, or no device listening at that address.
				this.msgStrOut.SetString(0, "Sending failed: "+e.Message);
			}
		}

		
	}
	
}
