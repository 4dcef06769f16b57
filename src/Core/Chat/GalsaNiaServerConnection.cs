/*
 * Opens a blocking TCP connection to an IPv4 address, sends strings to the server one at a time as
 * UTF-8 lines, and turns the incoming byte stream into line messages. Outgoing text goes through a
 * queue guarded by queueLock: QueueMessage starts SendNextMessage only when no send is in flight,
 * and each SendCallback calls it again until Dequeue on the empty queue ends the chain. Incoming
 * data uses one re-posted BeginReceive per connection; ReceiveCallback decodes each chunk, appends
 * it to dataCache and raises MessageReceived for every complete "\r\n"-terminated line. Connect
 * must run first, since it creates both the socket and the queue.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using UnityEngine;

//State object for receiving data from remote device
public class StateObject
{
	/// <summary>
	/// Each receive reads at most 256 bytes, so longer messages arrive over several callbacks and
	/// are joined in dataCache.
	/// </summary>
	public const int BufferSize = 256;
	public Socket socket = null;
	/// <summary>
	/// The same buffer is reused by every re-posted receive for this state.
	/// </summary>
	public byte[] buffer = new byte[BufferSize];
}

namespace GalsaNia.BW.Game.Core.Chat
{
	public class GalsaNiaServerConnection
	{
		
		#region Fields
		
		/// <summary>
		/// Replaced by each Connect call.
		/// </summary>
		private Socket client;
		
		/// <summary>
		/// Null until Connect runs, and replaced on each Connect, which drops anything still
		/// queued.
		/// </summary>
		private Queue<string> messageQueue;
		/// <summary>
		/// True while a send is in flight. It is read and written under queueLock.
		/// </summary>
		private bool queueIsRunning;
		private readonly object queueLock = new object();
		/// <summary>
		/// The decoder keeps the bytes of a character that was split at a buffer boundary and
		/// completes it on the next read.
		/// </summary>
		private readonly Decoder utf8Decoder = Encoding.UTF8.GetDecoder();
		
		/// <summary>
		/// Set after a successful connect and cleared by Close. ReceiveCallback returns early and
		/// SendMessageToServer sends nothing while it is false.
		/// </summary>
		private bool connectionIsActive;
		private bool endOfStream;
		
		public bool debugLogging = false;
		
		#endregion Fields
		
		#region Events
		
		public event MessageReceivedHandler MessageReceived;
		public event ConnectedHandler Connected;
		public event ConnectionFailedHandler ConnectionFailed;
		public event DisconnectedHandler Disconnected;
		
		/// <summary>
		/// Holds decoded text that has no "\r\n" yet. Connect does not clear it.
		/// </summary>
		public string dataCache = "";
		
		#endregion Events
		
		public GalsaNiaServerConnection () {
			
		}

		#region Members
		
		public bool IsConnected 
		{
			get 
			{
				// The pending receive takes whatever arrives, so the socket counts as closed once
				// that receive has read the end of the stream.
				return client.Connected && !endOfStream;
			}
		}
		
		/// <summary>
		/// Parse errors, connect errors and exceptions thrown by Connected handlers all land in the
		/// catch and raise ConnectionFailed. For example, a host name instead of a dotted address
		/// makes IPAddress.Parse throw.
		/// </summary>
		public void Connect(string ipAddressString, int port) {
			
			client = new Socket(AddressFamily.InterNetwork, SocketType.Stream,ProtocolType.Tcp);
			
			this.messageQueue = new Queue<string>();
			endOfStream = false;
			
			try {
				IPAddress ipAddress = IPAddress.Parse(ipAddressString);
				if ( debugLogging ) {
					UnityEngine.Debug.Log("Connecting on " + ipAddress + ":" + port + "...");
				}
				client.Connect(ipAddress, port);
				connectionIsActive = true;
				if ( debugLogging ) {
					UnityEngine.Debug.Log("Connected.");
				}
				if ( Connected != null ) {
					Connected();
				}
				StartReceiving();
			} catch (Exception ex) {
				if ( ConnectionFailed != null ) {
					ConnectionFailed();
				}
				if ( debugLogging ) {
					UnityEngine.Debug.LogError(ex);
				}
			}
		}
		
		/// <summary>
		/// The flag is cleared before the socket closes, so the pending receive callback returns
		/// without ending or re-posting the receive.
		/// </summary>
		public void Close() {
			if ( client != null && connectionIsActive ) {
				connectionIsActive = false;
				client.Shutdown(SocketShutdown.Both);
				client.Close();	
			}
        }
        
        /// <summary>
        /// With no send in flight, the message goes out at once on the caller's thread. Otherwise
        /// the running SendCallback chain picks it up.
        /// </summary>
        public void QueueMessage(string message) {
            lock (queueLock) {
                messageQueue.Enqueue(message);
                if ( !queueIsRunning ) {
                    SendNextMessage();
                }
            }
        }
		
		/// <summary>
		/// Monitor locks are re-entrant, so the call from inside QueueMessage's lock does not
		/// block. When the socket is not connected, it raises Disconnected and leaves the message
		/// queued.
		/// </summary>
		private void SendNextMessage() {
			lock (queueLock) {
				try {
					if ( !IsConnected ) {
						if ( Disconnected != null ) {
							Disconnected();
						}
						return;
					}
					// Dequeue on an empty queue throws InvalidOperationException, which the catch
					// treats as the end of the queue. The flag is set only after a successful
					// Dequeue.
					string nextMessage = messageQueue.Dequeue();
					queueIsRunning = true;
					SendMessageToServer(nextMessage);
				} catch (System.InvalidOperationException) {
					queueIsRunning = false;
					if ( debugLogging ) {
						UnityEngine.Debug.Log ("All messages from queue sent.");
					}
				}
			}
		}
		
		private void SendMessageToServer(string message) {
			if ( debugLogging ) {
				UnityEngine.Debug.Log ("Sending message '" + message + "'.");
			}
			// Environment.NewLine is "\r\n" on Windows and "\n" elsewhere, so on Windows "hi" goes
			// out as "hi\r\n".
			byte[] bytesToSend = Encoding.UTF8.GetBytes(message + Environment.NewLine);
			
			// When no send is started, no SendCallback follows.
			if ( !connectionIsActive ) {
				return;
			}
			client.BeginSend(bytesToSend, 0, bytesToSend.Length, SocketFlags.None, SendCallback, client);
		}
		
		/// <summary>
		/// Chains the next send. On failure it clears queueIsRunning, so the next QueueMessage
		/// restarts sending with the messages that are still queued.
		/// </summary>
		private void SendCallback(IAsyncResult result){
			try {
				Socket clientSocket = (Socket)result.AsyncState;
				int bytesSent = clientSocket.EndSend(result);
				
				if ( debugLogging ) {
					UnityEngine.Debug.Log ("Sent " + bytesSent + " bytes to server.");
				}
				
				SendNextMessage();
			} catch (Exception ex) {
				lock (queueLock) {
					queueIsRunning = false;
				}
				if ( debugLogging ) {
					UnityEngine.Debug.LogError(ex);
				}
			}
		}
		
		private void StartReceiving() {
			if ( debugLogging ) {
				UnityEngine.Debug.Log("Start Receiving...");
			}
			try{
				// One state object per connection, reused by every re-posted receive.
				StateObject state = new StateObject();
				state.socket = client;
				client.BeginReceive( 
		            state.buffer, 
		            0, 
		            StateObject.BufferSize, 
		            0, 
		            new AsyncCallback(ReceiveCallback), 
		            state ); 
			} catch(Exception ex){
				if ( debugLogging ) {
					Debug.LogError(ex);
				}
			}
		}
		
		private void ReceiveCallback(IAsyncResult result) {
			try{
				StateObject state = (StateObject)result.AsyncState;
				Socket clientSocket = state.socket;
				
				// check if the connection has closed
				if (!connectionIsActive) {
					// connection has closed
					return;
				}
				
				// A read of 0 bytes means the remote side closed the connection. IsConnected then
				// turns false and no further receive is posted.
				int bytesRead = clientSocket.EndReceive(result);
				endOfStream = bytesRead == 0;
				char[] chars = new char[utf8Decoder.GetCharCount(state.buffer, 0, bytesRead)];
				int charCount = utf8Decoder.GetChars(state.buffer, 0, bytesRead, chars, 0);
				string readData = new string(chars, 0, charCount);
  			    
  			    dataCache += readData;
  			    
  			    if ( debugLogging ) {
					Debug.Log("Read " + bytesRead + " bytes from socket.");
				}
				
				// Extract all messages from data cache
				int index = 0;
				while (index != -1) {
					// Example: "A\r\nB\r\nC" first finds index 1, which yields "A\r" and leaves
					// "B\r\nC". The next pass yields "B\r", and "C" waits for more data.
					index = dataCache.IndexOf("\r\n");
					if (index != -1) {
						string receivedMessage = dataCache.Substring(0, index + 1);
						dataCache = dataCache.Remove(0, index + 2);
						
						OnMessageReceived(receivedMessage);
					}
				}

				// As long as data arrives, keep receiving
			    if (bytesRead > 0) {
			        // Get the rest of the data.
					clientSocket.BeginReceive(
						state.buffer, 
						0,
						StateObject.BufferSize, 
						0,
						new AsyncCallback(ReceiveCallback), 
						state 
					);
			    }
			} catch (Exception ex){
				// Exceptions thrown by MessageReceived handlers also end up here. If the socket is
				// still connected, no Disconnected is raised and no new receive is posted.
				if (!IsConnected && Disconnected != null ) {
					// Connection closed
					Disconnected();
				}
				if ( debugLogging ) {
					UnityEngine.Debug.LogError(ex);
				}
			}
		}
		
		/// <summary>
		/// Runs on the thread that completed the receive, not on the thread that called Connect.
		/// </summary>
		private void OnMessageReceived(string message) {
			if ( debugLogging ) {
				UnityEngine.Debug.Log ("Message Received: " + message);
			}

			if ( MessageReceived != null ) {
				MessageReceived(message);
			}
		}
		
		#endregion Members
	}
}
