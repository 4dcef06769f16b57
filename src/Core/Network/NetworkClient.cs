/*
 * Wraps a TcpClient that connects asynchronously and then keeps one read pending at a time,
 * decoding each chunk with Encoding and raising OnDataReceived with the text. OnConnectionChanged
 * is raised after each connect attempt and whenever a read finds the link dropped. Connect
 * replaces the client; the connect callback starts the read loop with a buffer carried as the
 * async state, and each completed read issues the next one. Writes are asynchronous, and
 * exceptions in the callbacks are caught and ignored.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace GalsaNia.BW.Game.Core.Network
{
	public class NetworkClient
	{
		public event EventHandler OnConnectionChanged;

		internal event EventHandler<DataEventArgs> OnDataReceived;

		public Encoding Encoding { get; set; }

		public bool Connected { get; private set; }

		public NetworkClient() {
			Encoding = Encoding.Default;
			Connected = false;

			tcpClient = new TcpClient(AddressFamily.InterNetwork);
		}

		public void Connect(IPAddress ip, int port) {
			if(Connected)
				tcpClient.Close();
			tcpClient = new TcpClient(AddressFamily.InterNetwork);
			// 10 * 1024 * 1024 is 10,485,760 bytes, which is also the size of each read buffer.
			tcpClient.ReceiveBufferSize = 10 * 1024 * 1024;
			tcpClient.BeginConnect(ip, port, ConnectCallback, tcpClient);
		}

		private void ConnectCallback(IAsyncResult result) {
			try {
				Connected = tcpClient.Connected;
				if(Connected) {
					NetworkStream networkStream = tcpClient.GetStream();
					byte[] buff = new byte[tcpClient.ReceiveBufferSize];
					networkStream.BeginRead(buff, 0, buff.Length, ReadCallback, buff);
				}
				else
					tcpClient.Close();

				// Fires after both successful and failed attempts, so listeners should read
				// Connected.
				FireConnectionChanged();
			}
			catch(Exception) {
			}
		}

		private void FireDataReceived(string data) {
			if(OnDataReceived != null)
				OnDataReceived(this, new DataEventArgs {Data = data});
		}

		private void FireConnectionChanged() {
			if(OnConnectionChanged != null)
				OnConnectionChanged(this, EventArgs.Empty);
		}

		private void ReadCallback(IAsyncResult result) {
			try {
				// Catches a drop that happened while the read was pending before the read is
				// ended.
				bool connected = tcpClient.Connected;
				if(connected != Connected) {
					Connected = connected;
					FireConnectionChanged();
				}
				if(connected) {
					NetworkStream networkStream = tcpClient.GetStream();
					int read = networkStream.EndRead(result);
					// A read of zero bytes means the remote side closed the connection.
					if(read == 0) {
						Connected = false;
						FireConnectionChanged();
					}
					else {
						var buff = result.AsyncState as byte[];
						// Each event carries the text of one read, which need not line up with any
						// message boundary.
						string data = Encoding.GetString(buff, 0, read);
						FireDataReceived(data);
						// The buffer can be reused because its bytes were already decoded into the
						// string.
						networkStream.BeginRead(buff, 0, buff.Length, ReadCallback, buff);
					}
				}
			}
			catch(Exception) {
				// The event fires only if the client was still marked connected, so a drop is not
				// reported twice.
				if(Connected) {
					Connected = false;
					FireConnectionChanged();
				}
			}
		}

		public void Write(string data) {
			byte[] bytes = Encoding.GetBytes(data);
			Write(bytes);
		}
		public void Write(byte[] bytes) {
			NetworkStream networkStream = tcpClient.GetStream();
			// The client is passed as state so the callback ends the write on the client that
			// began it.
			networkStream.BeginWrite(bytes, 0, bytes.Length, WriteCallback, tcpClient);
		}

		private void WriteCallback(IAsyncResult result) {
			try {
				var state = result.AsyncState as TcpClient;
				var net = state.GetStream();
				net.EndWrite(result);
				net.Flush();
			}
			catch(Exception) {
			}
		}

		private TcpClient tcpClient;
	}
}
