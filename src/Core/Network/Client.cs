/*
 * Holds a TCP connection together with a byte buffer supplied by the caller. The constructor
 * throws ArgumentNullException if either one is null, so both properties always hold values.
 */
namespace GalsaNia.BW.Game.Core.Network
{
    using System;
    using System.Net.Sockets;

    class Client
    {
        public Client(TcpClient tcpClient, byte[] buffer)
        {
            if (tcpClient == null)
            {
                throw new ArgumentNullException("tcpClient");
            }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");

            }

            TcpClient = tcpClient;
            Buffer = buffer;
        }

        public TcpClient TcpClient { get; private set; }
        public byte[] Buffer { get; private set; }
        public NetworkStream NetworkStream
        {
            get
            {
                // The stream is not cached. Every read of this property calls GetStream on the
                // held TcpClient.
                return TcpClient.GetStream();

            }

 
        }
    }
}
