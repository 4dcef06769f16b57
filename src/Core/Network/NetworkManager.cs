/*
 * Sends a text notice to the peer whenever the OrderDispatcher dispatches an order, and hands
 * received text to OnDataReceived listeners. Receive and connection callbacks from the server or
 * client only record data in shared fields. Update, called repeatedly with elapsed time, drains
 * those fields and raises OnDataReceived and OnConnectionChanged, so listeners run on Update's
 * caller. StartListen or TryConnect must be called before Send can write anything.
 */
using System;
using System.Net;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.Network
{
    public class NetworkManager
    {
        public event EventHandler OnConnectionChanged;
        public bool Connected { get; private set; }

        OrderDispatcher OrderDispatcher;

        Server server;
        NetworkClient client;
        Queue<string> messages;

        public NetworkManager(OrderDispatcher OrderDispatcher)
        {
            this.OrderDispatcher = OrderDispatcher;
            OrderDispatcher.OnOrderDispatched += OrderDispatcher_OnOrderDispatched;

            messages = new Queue<string>();

            Connected = false;
        }

        void OrderDispatcher_OnOrderDispatched(object sender, OrderEventArgs e)
        {
            Send("An Order was executed");
        }

        public bool Send(string data)
        {
            // Returns false only when neither side exists. It still returns true when the client
            // exists but is not connected and nothing was written.
            if (server == null && client == null)
            {
                return false;
            }

            if (server != null)
                server.Write(data);

            if (client != null && client.Connected)
                client.Write(data);

            return true;
        }

        bool conn = false;
        public void Update(float dtime)
        {
            // Received text is batched: each drain resets the timer to 1, and the buffer fires
            // once 1 unit of dtime passes with no new data. For example, with dtime 0.3 and one
            // message, the timer goes 1, 0.7, 0.4, 0.1, then -0.2, and the fifth call fires.
            if (_timeToFire > 0)
            {
                _timeToFire -= dtime;
                if (_timeToFire <= 0)
                {
                    this.FireDataReceived(_dataBuffer);
                    _dataBuffer = "";
                }
            }

            if (messages.Count > 0)
            {
                lock (messages)
                {
                    while (messages.Count > 0)
                    {
                        _dataBuffer += messages.Dequeue();
                    }
                    _timeToFire = 1f;
                }
            }

            // conn is written by the connection callback. Comparing it here raises
            // OnConnectionChanged once per change, and from Update rather than from the callback.
            if (conn != Connected)
            {
                Connected = conn;

                if (OnConnectionChanged != null)
                {
                    OnConnectionChanged(this, EventArgs.Empty);
                }
            }
        }

        private string _dataBuffer = "";
        
        internal event EventHandler<DataEventArgs> OnDataReceived;

        private void FireDataReceived(string data)
        {
            if (OnDataReceived != null)
            {
                OnDataReceived(this, new DataEventArgs() { Data = data });
            }
        }

        public void StartListen()
        {
            if (server == null)
            {
                server = new Server(IPAddress.Parse("127.0.0.1"), 13000);

                server.OnDataReceived += client_OnDataReceived;
                server.OnConnectionChanged += client_OnConnectionChanged;
            }
            server.Start();
        }

        void client_OnConnectionChanged(object sender, EventArgs e)
        {
            // A server, when present, decides the state even if a client also exists.
            if (server != null)
            {
                conn = server.Connected;
            }
            else if (client != null)
            {
                conn = client.Connected;
            }
            else
            {
                conn = false;
            }
        }

        private float _timeToFire = 0;

        void client_OnDataReceived(object sender, DataEventArgs e)
        {
            lock (messages)
            {
                messages.Enqueue(e.Data);
            }
        }

        public void TryConnect()
        {
            if (client == null)
            {
                client = new NetworkClient();
                client.OnDataReceived += client_OnDataReceived;
                client.OnConnectionChanged += client_OnConnectionChanged;
            }

            client.Connect(IPAddress.Parse("127.0.0.1"), 13000);
        }
    }
}
