using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using VVVV.PluginInterfaces.V1;

namespace VVVV.Nodes
{
    public class PluginTemplate: IPlugin, IDisposable
    {
        #region field declaration
        private IPluginHost FHost;
        
        // input pin declaration
        private IStringIn dstFPTHStrInp;
        private IValueIn listenValInp;

        // output pin declaration
        private IStringOut msgStrOut;
        private IValueOut receivedValOut;
        private IStringOut fileStrOut;
        private IStringOut macStrOut;

        // state variables
        Thread thread;
        ObexListener listener;
        bool disposed = false;
        bool running = true;
        String path = "c:\\";
        bool msg = false;
        bool received = false;
        String filename = "";
        String remoteMac = "";

        #endregion field declaration
        #region constructor
		public PluginTemplate()
		{    
            // enable BT if it's off
            if (BluetoothRadio.IsSupported) {
                if (BluetoothRadio.PrimaryRadio.Mode == RadioMode.PowerOff) {
                    BluetoothRadio.PrimaryRadio.Mode = RadioMode.Discoverable;
                }
            }
		}
		#endregion constructor
        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                }

                FHost.Log(TLogType.Debug, "Bluetooth pluging is being deleted");
            }

            // free nativ resources if there are any.
            disposed = true;
            if (listener != null)
                listener.Close();
            try { thread.Abort(); }
            catch (Exception) { }
            return;
    }

    ~PluginTemplate()
    {
        Dispose(false);
    }

    #endregion
    #region plugin info and configuration

        private static IPluginInfo FPluginInfo;
		//the nodes information
		public static IPluginInfo PluginInfo
		{
			get
			{
				if (FPluginInfo == null)
				{
					//fill out nodes info
					FPluginInfo = new PluginInfo();
                    
					//the nodes main name: use CamelCaps and no spaces
					FPluginInfo.Name = "Bluetooth Receiver";
					//the nodes category: try to reuse one from the given list
					FPluginInfo.Category = "Network";
					//the nodes version: optional. it is a very good idea to give versions to your nodes.
					FPluginInfo.Version = "OBEX";
					//the nodes author: your sign
					FPluginInfo.Author = "Alex Sample";
					//describe the nodes function
                    FPluginInfo.Help = "Offers basic functionality for sending objects via OBEX protocol to Bluetooth nodes.";
					//specify a comma separated list of tags that describe the node
					FPluginInfo.Tags = "";
					//give credits to thirdparty code used
					FPluginInfo.Credits = "32feet.net";
					//any known problems?
					FPluginInfo.Bugs = "";
					//any specific usage warnings?
					FPluginInfo.Warnings = "";

					//leave below as is
					System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
					System.Diagnostics.StackFrame sf = st.GetFrame(0);
					System.Reflection.MethodBase method = sf.GetMethod();
					FPluginInfo.Namespace = method.DeclaringType.Namespace;
					FPluginInfo.Class = method.DeclaringType.Name;
				}
				return FPluginInfo;
			}
		}

		//this method gets called, when Config data from the host is received
		public void Configurate(IPluginConfig Input)
		{
		}

        public bool AutoEvaluate
        {
            get {
                return true;
            }
        }
		#endregion plugin info and configuration
		#region pin creation
		//this method gets called, when the node is loaded, but before Configurate.
		//input and output pins must be created here
		public void SetPluginHost(IPluginHost Host)
		{
            //assign host
			FHost = Host;
			
			//create input pin
            FHost.CreateStringInput("Save To", TSliceMode.Single, TPinVisibility.True, out this.dstFPTHStrInp);
            this.dstFPTHStrInp.SetSubType("c:\\", false);
			
            FHost.CreateValueInput("Do Listen", 1, null, TSliceMode.Single, TPinVisibility.True, out this.listenValInp);
            this.listenValInp.SetSubType(0, 1, 1, 0, false, true, false);
			
			//create output pin
            FHost.CreateStringOutput("Status", TSliceMode.Single, TPinVisibility.True, out this.msgStrOut);
			this.msgStrOut.SetSubType("sleeping", false);
			
			FHost.CreateValueOutput("Received", 1, null, TSliceMode.Single, TPinVisibility.True, out this.receivedValOut);
			this.receivedValOut.SetSubType(0, 1, 1, 0, false, true, false);
            FHost.CreateStringOutput("Filename", TSliceMode.Single, TPinVisibility.True, out this.fileStrOut);
            fileStrOut.SetSubType("", false);
            FHost.CreateStringOutput("Sender Address", TSliceMode.Single, TPinVisibility.True, out this.macStrOut);
            macStrOut.SetSubType("", false);
		}
		#endregion pin creation
		//here we go, thats the method called at update
	    public void Evaluate(int SpreadMax)
	    {
            double temp_value;
            if (this.listenValInp.PinIsChanged)
            {
                this.listenValInp.GetValue(0, out temp_value);
                if (temp_value == 1)
                {
                    listener = new ObexListener(ObexTransport.Bluetooth);
                    listener.Start();
                    thread = new Thread(listen);
                    thread.Start();
                    msgStrOut.SetString(0, "listening");
                }
                else
                {
                    if (listener != null)
                        listener.Close();
                    try { thread.Abort(); }
                    catch (Exception) { }
                    msgStrOut.SetString(0, "sleeping");
                }
            }

            if (dstFPTHStrInp.PinIsChanged)
            {
                dstFPTHStrInp.GetString(0, out path);
            }
            if (msg)
            {
                msgStrOut.SetString(0, "receiving");
                fileStrOut.SetString(0, filename);
                macStrOut.SetString(0, remoteMac);
                msg = false;
            }
            if (received)
            {
                this.receivedValOut.SetValue(0, 1);
                received = false;
            }
            else {
                this.receivedValOut.SetValue(0, 0);
            }
	    }

        void listen()
        {
            while (running) {
                ObexListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // the listener was closed
                ObexListenerRequest request = context.Request;
                remoteMac=  request.RemoteEndPoint.ToString();
                if (remoteMac.Length > 12)
                {
                    remoteMac = remoteMac.Substring(0, 12);
                }
                String name = Path.GetFileName(request.RawUrl.Replace("/", "").Replace("%EF%BF%BD", ""));
                if (name.Length == 0 || name == "." || name == "..")
                {
                    continue;
                }
                filename = path + name;
                try { request.WriteFile(filename); }
                catch (Exception) { continue; } // no such folder as Save To, or the file can't be written there
                received = true;
                msg = true;               
            }			
        }

    }
}
