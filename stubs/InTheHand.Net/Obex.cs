// Stand-in for 32feet.NET's OBEX push, over loopback TCP in place of RFCOMM. A push is this radio's
// address, the object's name and its bytes; the receiving end answers one byte when it has them all.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace InTheHand.Net
{
	/// <summary>
	/// This stub defines only the Bluetooth transport, whereas 32feet.NET's ObexTransport also has
	/// IrDA and Tcp.
	/// </summary>
	public enum ObexTransport { Bluetooth }

	public class BluetoothEndPoint
	{
		readonly BluetoothAddress address;
		readonly int port;

		internal BluetoothEndPoint(BluetoothAddress address, int port) { this.address = address; this.port = port; }

		public override string ToString() { return address + ":" + port; }
	}

	public class ObexWebRequest
	{
		readonly Uri uri;
		byte[] data = new byte[0];

		public ObexWebRequest(Uri requestUri) { uri = requestUri; }

		public void ReadFile(string fileName) { data = File.ReadAllBytes(fileName); }

		// Pushes the object to the device named by the Uri's host.
		public ObexWebResponse GetResponse()
		{
			BluetoothAddress device = BluetoothAddress.Parse(uri.Host);
			string portFile = Air.ObexFile(device);
			if (!File.Exists(portFile)) throw new WebException("No device listening at " + device);
			TcpClient client = new TcpClient();
			client.Connect(IPAddress.Loopback, int.Parse(File.ReadAllText(portFile)));
			BinaryWriter writer = new BinaryWriter(client.GetStream());
			writer.Write(Air.Own.ToString());
			writer.Write(Uri.UnescapeDataString(uri.AbsolutePath));
			writer.Write(data.Length);
			writer.Write(data);
			if (client.GetStream().ReadByte() != 1) throw new WebException("The device did not take the object");
			return new ObexWebResponse(client);
		}
	}

	public class ObexWebResponse
	{
		readonly TcpClient client;

		internal ObexWebResponse(TcpClient client) { this.client = client; }

		public void Close() { client.Close(); }
	}
}

namespace InTheHand.Net.Sockets
{
	public class ObexListener
	{
		TcpListener listener;
		string portFile;

		/// <summary>
		/// The transport argument is ignored here; 32feet.NET's listener uses it to choose the
		/// medium it listens on.
		/// </summary>
		public ObexListener(ObexTransport transport) { }

		public bool IsListening { get; private set; }

		public void Start()
		{
			portFile = Air.ObexFile(Air.Own);
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			File.WriteAllText(portFile, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
			IsListening = true;
		}

		public void Stop()
		{
			if (!IsListening) return;
			IsListening = false;
			listener.Stop();
			File.Delete(portFile);
		}

		public void Close() { Stop(); }

		// Waits for the next push.
		public ObexListenerContext GetContext()
		{
			using (TcpClient client = listener.AcceptTcpClient())
			{
				BinaryReader reader = new BinaryReader(client.GetStream());
				BluetoothEndPoint sender = new BluetoothEndPoint(BluetoothAddress.Parse(reader.ReadString()), ((IPEndPoint)client.Client.RemoteEndPoint).Port);
				string name = reader.ReadString();
				byte[] data = reader.ReadBytes(reader.ReadInt32());
				client.GetStream().WriteByte(1);
				return new ObexListenerContext(new ObexListenerRequest(name, sender, data));
			}
		}
	}

	public class ObexListenerContext
	{
		internal ObexListenerContext(ObexListenerRequest request) { Request = request; }

		public ObexListenerRequest Request { get; }
	}

	public class ObexListenerRequest
	{
		readonly byte[] data;

		internal ObexListenerRequest(string rawUrl, BluetoothEndPoint remoteEndPoint, byte[] data)
		{
			RawUrl = rawUrl;
			RemoteEndPoint = remoteEndPoint;
			this.data = data;
		}

		public string RawUrl { get; }
		public BluetoothEndPoint RemoteEndPoint { get; }

		public void WriteFile(string fileName) { File.WriteAllBytes(fileName, data); }
	}
}
