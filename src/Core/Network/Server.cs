using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace GalsaNia.BW.Game.Core.Network
{
	/// <summary>
	/// The listening side of NetworkManager's link: accepts connections, reads from each one and
	/// writes to all of them, in NetworkClient's encoding. Events fire on thread-pool callback
	/// threads.
	/// </summary>
	public class Server
	{
		public event EventHandler OnConnectionChanged;

		internal event EventHandler<DataEventArgs> OnDataReceived;

		public Encoding Encoding { get; set; }

		public bool Connected
		{
			get { lock (_clients) return _clients.Any(c => c.TcpClient.Connected); }
		}

		public Server(IPAddress ip, int port)
		{
			Encoding = Encoding.Default;
			_listener = new TcpListener(ip, port);
		}

		/// <summary>
		/// Starts listening; a repeated call while listening does nothing.
		/// </summary>
		public void Start()
		{
			if (_listening)
				return;
			_listener.Start();
			_listening = true;
			_listener.BeginAcceptTcpClient(AcceptCallback, null);
		}

		private void AcceptCallback(IAsyncResult result)
		{
			try {
				var client = new Client(_listener.EndAcceptTcpClient(result), new byte[64 * 1024]);
				lock (_clients)
					_clients.Add(client);
				FireConnectionChanged();
				client.NetworkStream.BeginRead(client.Buffer, 0, client.Buffer.Length, ReadCallback, client);
				_listener.BeginAcceptTcpClient(AcceptCallback, null);
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// A zero-byte read means the peer closed: the client is dropped.
		/// </summary>
		private void ReadCallback(IAsyncResult result)
		{
			var client = (Client)result.AsyncState;
			try {
				int read = client.NetworkStream.EndRead(result);
				if (read == 0) {
					Drop(client);
					return;
				}
				string data = Encoding.GetString(client.Buffer, 0, read);
				if (OnDataReceived != null)
					OnDataReceived(this, new DataEventArgs { Data = data });
				client.NetworkStream.BeginRead(client.Buffer, 0, client.Buffer.Length, ReadCallback, client);
			}
			catch (Exception) {
				Drop(client);
			}
		}

		private void Drop(Client client)
		{
			lock (_clients)
				_clients.Remove(client);
			client.TcpClient.Close();
			FireConnectionChanged();
		}

		/// <summary>
		/// Sends the text to every connected client.
		/// </summary>
		public void Write(string data)
		{
			byte[] bytes = Encoding.GetBytes(data);
			List<Client> clients;
			lock (_clients)
				clients = _clients.ToList();
			foreach (var client in clients) {
				try {
					client.NetworkStream.Write(bytes, 0, bytes.Length);
				}
				catch (Exception) {
					Drop(client);
				}
			}
		}

		private void FireConnectionChanged()
		{
			if (OnConnectionChanged != null)
				OnConnectionChanged(this, EventArgs.Empty);
		}

		private readonly TcpListener _listener;
		private readonly List<Client> _clients = new List<Client>();
		private bool _listening;
	}
}
