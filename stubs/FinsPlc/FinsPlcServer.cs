using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FinsPlc
{
    /// <summary>
    /// A stand-in for the Omron PLC, not the real device. A plain FINS/TCP server on 127.0.0.1 that
    /// answers only what FinsDataDevice sends: the node-address handshake and the memory-area read
    /// (0101) and write (0102) commands for CIO and WR by bit (area codes 0x30, 0x31, one byte of
    /// 0 or 1 per bit) and DM by word (0x82, two big-endian bytes per word). Each area is kept as
    /// 65536 words; the memory lives as long as the server.
    /// </summary>
    public class FinsPlcServer
    {
        /// <summary>The FINS node of this PLC, returned by the handshake.</summary>
        public const byte ServerNode = 10;

        private readonly int _port;
        private readonly ushort[] _cio = new ushort[65536];
        private readonly ushort[] _wr = new ushort[65536];
        private readonly ushort[] _dm = new ushort[65536];
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly object _lock = new object();
        private TcpListener _listener;

        public FinsPlcServer(int port)
        {
            _port = port;
        }

        /// <summary>A word of an area, by any area code the server answers (0x30, 0x31, 0x82).</summary>
        public ushort this[byte area, int address]
        {
            get { lock (_lock) return Words(area)[address]; }
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, _port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (var client in _clients)
                    client.Close();
                _clients.Clear();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients)
                        _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Socket sock = client.Client;
                    // Auto-assigned client node: the last byte of the client's address, as the PLC does.
                    byte clientNode = ((IPEndPoint)sock.RemoteEndPoint).Address.GetAddressBytes()[3];
                    while (true)
                    {
                        byte[] head = ReceiveAll(sock, 8);
                        if (head == null || head[0] != 'F' || head[1] != 'I' || head[2] != 'N' || head[3] != 'S')
                            return;
                        int length = head[4] << 24 | head[5] << 16 | head[6] << 8 | head[7];
                        byte[] body = ReceiveAll(sock, length);
                        if (body == null)
                            return;
                        byte[] frame = new byte[8 + length];
                        head.CopyTo(frame, 0);
                        body.CopyTo(frame, 8);
                        sock.Send(Answer(frame, clientNode));
                    }
                }
            }
            catch (Exception)
            {
                // The client or the server closed the connection.
            }
            lock (_clients)
                _clients.Remove(client);
        }

        private byte[] Answer(byte[] frame, byte clientNode)
        {
            int command = frame[11];
            if (command == 0)
            {
                // Node address request: reply with command 1, the client node and the server node.
                byte[] reply = Header(16, 1);
                reply[19] = frame[19] != 0 ? frame[19] : clientNode;
                reply[23] = ServerNode;
                return reply;
            }
            if (command != 2 || frame.Length < 34)
            {
                // FINS/TCP error frame (command 3), error code 3: command not supported.
                byte[] error = Header(8, 3);
                error[15] = 3;
                return error;
            }

            int area = frame[28];
            int addr = frame[29] << 8 | frame[30];
            int bit = frame[31];
            int count = frame[32] << 8 | frame[33];
            bool bits = area == 0x30 || area == 0x31;
            int size = bits ? 1 : 2;
            bool read = frame[26] == 0x01 && frame[27] == 0x01;
            bool write = frame[26] == 0x01 && frame[27] == 0x02;

            ushort endCode = 0;
            byte[] data = new byte[0];
            lock (_lock)
            {
                ushort[] words = Words((byte)area);
                if (frame[20] != ServerNode)
                    endCode = 0x0201;
                else if (!read && !write)
                    endCode = 0x0401;
                else if (words == null)
                    endCode = 0x1101;
                else if ((bits ? (addr * 16 + bit + count + 15) / 16 : addr + count) > words.Length)
                    endCode = 0x1103;
                else if (write && frame.Length != 34 + count * size)
                    endCode = 0x1003;
                else if (read)
                {
                    data = new byte[count * size];
                    for (int i = 0; i < count; i++)
                    {
                        if (bits)
                        {
                            int n = addr * 16 + bit + i;
                            data[i] = (byte)((words[n / 16] >> (n % 16)) & 1);
                        }
                        else
                        {
                            data[i * 2] = (byte)(words[addr + i] >> 8);
                            data[i * 2 + 1] = (byte)words[addr + i];
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (bits)
                        {
                            int n = addr * 16 + bit + i;
                            ushort mask = (ushort)(1 << (n % 16));
                            words[n / 16] = (ushort)(frame[34 + i] != 0 ? words[n / 16] | mask : words[n / 16] & ~mask);
                        }
                        else
                        {
                            words[addr + i] = (ushort)(frame[34 + i * 2] << 8 | frame[34 + i * 2 + 1]);
                        }
                    }
                }
            }

            // Response: FINS/TCP header, FINS header with the nodes swapped, command, end code, data.
            byte[] resp = Header(22 + data.Length, 2);
            resp[16] = 0xC0;
            resp[18] = 0x02;
            resp[19] = frame[22];
            resp[20] = frame[23];
            resp[21] = frame[24];
            resp[22] = frame[19];
            resp[23] = frame[20];
            resp[24] = frame[21];
            resp[25] = frame[25];
            resp[26] = frame[26];
            resp[27] = frame[27];
            resp[28] = (byte)(endCode >> 8);
            resp[29] = (byte)endCode;
            data.CopyTo(resp, 30);
            return resp;
        }

        /// <summary>"FINS", the length (bytes after the first 8), the command and a zero error code.</summary>
        private static byte[] Header(int length, byte command)
        {
            byte[] frame = new byte[8 + length];
            frame[0] = (byte)'F';
            frame[1] = (byte)'I';
            frame[2] = (byte)'N';
            frame[3] = (byte)'S';
            frame[6] = (byte)(length >> 8);
            frame[7] = (byte)length;
            frame[11] = command;
            return frame;
        }

        private ushort[] Words(byte area)
        {
            switch (area)
            {
                case 0x30: return _cio;
                case 0x31: return _wr;
                case 0x82: return _dm;
                default: return null;
            }
        }

        private static byte[] ReceiveAll(Socket sock, int count)
        {
            byte[] buffer = new byte[count];
            int got = 0;
            while (got < count)
            {
                int n = sock.Receive(buffer, got, count - got, SocketFlags.None);
                if (n == 0)
                    return null;
                got += n;
            }
            return buffer;
        }
    }
}
