// Stand-in for the KCP library's KcpProject.v2.UdpSocket, plain UDP without KCP; not that library's code.
using System;
using System.Net.Sockets;

namespace KcpProject.v2
{
    public class UdpSocket
    {
        readonly Action<byte[]> onReceive;
        readonly byte[] buffer = new byte[65536];
        Socket socket;

        public UdpSocket(Action<byte[]> onReceive)
        {
            this.onReceive = onReceive;
        }

        public void Connect(AddressFamily family, string host, ushort port)
        {
            socket = new Socket(family, SocketType.Dgram, ProtocolType.Udp);
            socket.Connect(host, port);
        }

        public void Send(byte[] data)
        {
            try
            {
                socket.Send(data);
            }
            catch (SocketException)
            {
            }
        }

        public void Update()
        {
            Socket s = socket;
            if (s == null)
            {
                return;
            }
            try
            {
                while (s.Available > 0)
                {
                    int n = s.Receive(buffer);
                    byte[] data = new byte[n];
                    Buffer.BlockCopy(buffer, 0, data, 0, n);
                    onReceive(data);
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Close()
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
        }
    }
}
