/*
 * Exchanges process inputs and outputs with a PLC over TCP using FINS frames built byte by byte.
 * Open connects, sends a 20-byte handshake and keeps bytes from the 24-byte reply in Client and
 * Server. The last byte of each is placed in every block frame, so Open must succeed before Read
 * or Write. Read fills a PLC_INPUT_DATA with DI bytes and AI floats, and Write sends the AO floats
 * and then the DO bytes of a PLC_OUTPUT_DATA, each block at its configured area, start address and
 * length. Every reply passes through the two RaiseException routines, which mark the device closed
 * on any non-zero status. An empty address makes Open, Write and IsOpen report success and Read
 * return zeroed arrays without network traffic.
 */
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;
using Torrozo.Triton160.RT.PLC;
using System;
using System.Net.Sockets;

namespace Torrozo.Core.RT.PLC
{



    public class FinsDataDevice : IDataDevice
    {
        /// <summary>
        /// Overwritten by the constructor; an empty or null value switches every guarded member
        /// into the mode where nothing is sent.
        /// </summary>
        private string _ip = "192.168.10.10";
        /// <summary>
        /// Fixed: the constructor takes no port, so every connection and log message uses this
        /// value.
        /// </summary>
        private int port = 9600;
        /// <summary>
        /// msock is the TcpClient's socket, and all frames go through it. Close disposes and clears
        /// msender but leaves msock referring to the closed socket, so a later send throws and is
        /// caught by Read or Write.
        /// </summary>
        private TcpClient msender;
        private Socket msock;

        /// <summary>
        /// Gates the failure log in Open: CLK is set on each failed attempt, and the exception is
        /// logged only when Q reads true afterward.
        /// </summary>
        private R_TRIG _failedTrigger = new R_TRIG();

        private DeviceTimer _timerWrite = new DeviceTimer();
        private DeviceTimer _timerRead = new DeviceTimer();

        /// <summary>
        /// Four bytes taken from the handshake reply, offsets 16-19 for Client and 20-23 for
        /// Server. Only index 3 of each is used, copied to frame offsets 23 and 20. Both stay null
        /// until an Open gets a reply.
        /// </summary>
        private byte[] Client;
        private byte[] Server;

        /// <summary>
        /// Each block is a start address, a length and a BlockType. Address and length are cast to
        /// ushort when used, so in the default unchecked context a value above 65535 keeps only its
        /// low 16 bits (70000 becomes 4464). The BlockType becomes a single byte at frame offset
        /// 28.
        /// </summary>
        private int _diStartPosition;
        private int _diLength;
        private BlockType _diBlockType;
        private int _doStartPosition;
        private int _doLength;
        private BlockType _doBlockType;

        private int _aiStartPosition;
        private int _aiLength;
        private BlockType _aiBlockType;
        private int _aoStartPosition;
        private int _aoLength;
        private BlockType _aoBlockType;

        private bool _isOpened = false;
        public bool IsOpened { get { return _isOpened; } }

        /// <summary>
        /// Stores the address and block settings only; no connection is made until Open is called.
        /// </summary>
        public FinsDataDevice(string ip, int diStartPosition, int diLength, BlockType diBlockType,
                             int doStartPosition, int doLength, BlockType doBlockType,
                             int aiStartPosition, int aiLength, BlockType aiBlockType,
                             int aoStartPosition, int aoLength, BlockType aoBlockType)
        {
            _ip = ip;

            _diStartPosition = diStartPosition;
            _diLength = diLength;
            _diBlockType = diBlockType;
            _doStartPosition = doStartPosition;
            _doLength = doLength;
            _doBlockType = doBlockType;

            _aiStartPosition = aiStartPosition;
            _aiLength = aiLength;
            _aiBlockType = aiBlockType;
            _aoStartPosition = aoStartPosition;
            _aoLength = aoLength;
            _aoBlockType = aoBlockType;
        }

        // 连接
        public bool Open()
        {
            // With no address the device counts as connected without a socket, so the caller sees
            // success and no handshake is attempted.
            if (string.IsNullOrEmpty(_ip))
                return true;

            try
            {
                // Closing first disposes any earlier client, so a reconnect never leaves two
                // connections open.
                Close();
                _isOpened = false;

                // The TcpClient constructor connects synchronously; a refused or unreachable host
                // throws into the catch with _isOpened still false.
                msender = new TcpClient(_ip, port);
                msock = msender.Client;

                // The handshake must come before any block command, because its reply supplies the
                // Client and Server bytes that the frame builders read.
                msock.Send(HandShake());
                byte[] result = new byte[24];
                // A single Receive is expected to deliver the whole 24-byte reply. Any bytes it
                // does not fill stay zero and are copied as they are.
                msock.Receive(result, SocketFlags.None);

                Client = new byte[4];
                Client[0] = result[16];
                Client[1] = result[17];
                Client[2] = result[18];
                Client[3] = result[19];

                Server = new byte[4];
                Server[0] = result[20];
                Server[1] = result[21];
                Server[2] = result[22];
                Server[3] = result[23];

                _isOpened = true;
            }
            catch (Exception e)
            {
                // CLK is set on every failure; whether the exception is logged depends only on the
                // trigger's Q output.
                _failedTrigger.CLK = true;
                if (_failedTrigger.Q)
                {
                    LOG.Write(e, string.Format("Communication failed with PLC {0}:{1}", _ip, port));
                }
                return false;
            }
            // Only a successful connect sets RST on the trigger; failures only set CLK.
            _failedTrigger.RST = true;
            _isOpened = true;
            LOG.Write(string.Format("连接成功，PLC {0}:{1}", _ip, port));
            return true;
        }

        // 关闭连接
        public void Close()
        {
            if (string.IsNullOrEmpty(_ip))
                return;

            try
            {
                // msender is null before the first Open and after any Close, so repeated Close
                // calls log and dispose only once.
                if (msender != null)
                {
                    LOG.Write(string.Format("关闭连接，PLC {0}:{1}", _ip, port));
                    _isOpened = false;
                    msender.Close();
                    msender = null;
                }
            }
            catch (Exception e)
            {
                LOG.Write(e);
            }
        }

        /// <summary>
        /// DI and AI are always allocated at 200 elements, so the configured lengths must not
        /// exceed 200. On an exception the method closes the connection and returns null, not a
        /// partial object; an error reply, which marks the device closed, also returns null.
        /// </summary>
        public object Read<T>()
        {
            PLC_INPUT_DATA obj = new PLC_INPUT_DATA();

            obj.DI = new byte[200];
            obj.AI = new float[200];

            // In the empty-address mode the caller still gets a full object with zero-filled
            // arrays.
            if (string.IsNullOrEmpty(_ip))
                return obj;
            // No IsOpened check comes before the sends. Before any successful Open, Server is null
            // and building the first frame throws, which the catch logs before closing.
            try
            {
                // The generic T is ignored. DI is read before AI, and an error reply in the DI
                // read does not stop the AI read, because the status check only clears _isOpened
                // without throwing.
                ReadBlock<Byte>(_diBlockType, (ushort)_diStartPosition, (ushort)_diLength, ref obj.DI);

                ReadBlock_float(_aiBlockType, (ushort)_aiStartPosition, (ushort)_aiLength, ref obj.AI);

                // _isOpened is read after both blocks, so a non-zero status in either reply turns
                // the result into null even though no exception was thrown.
                return _isOpened ? (object)obj : null;
            }
            catch (Exception e)
            {
                LOG.Error(string.Format("PLC ({0}) Read exception.", _ip), e);
                // After an exception the connection is closed and Read never reconnects itself;
                // the caller must call Open again.
                Close();
            }
            return null;
        }

        /// <summary>
        /// The buffer must be a PLC_OUTPUT_DATA; any other type fails the cast, is logged, and
        /// closes the connection. An error reply, which marks the device closed, returns false.
        /// </summary>
        public bool Write<T>(T buffer)
        {
            // An empty address returns true before the cast, so a wrong buffer type only shows up
            // when an address is set.
            if (string.IsNullOrEmpty(_ip))
                return true;
            try
            {
                _timerWrite.Start(0);
                // The cast goes through object because C# does not allow a direct cast from an
                // unconstrained type parameter to a concrete class type.
                PLC_OUTPUT_DATA tmpData = (PLC_OUTPUT_DATA)(object)buffer;

                // AO is sent before DO, so if the AO block throws, DO is not written in this call.
                // An AO error reply does not stop the DO write, because it only clears _isOpened,
                // and that is what gets returned.
                WriteBlock_hex(_aoBlockType, (ushort)_aoStartPosition, (ushort)_aoLength, tmpData.AO);

                WriteBlock_Byte(_doBlockType, (ushort)_doStartPosition, (ushort)_doLength, tmpData.DO);

                return _isOpened;
            }
            catch (Exception e)
            {
                LOG.Error(string.Format("PLC ({0})Write exception.", _ip), e);
                Close();
            }
            return false;
        }

        // Read Value
        private void ReadBlock<T>(BlockType type, ushort addr, ushort len, ref T[] data)
        {
            // Read
            byte[] finsHeade1 = new byte[34];
            // Layout shared by all block frames: bytes 0-3 are the same prefix as the handshake,
            // and bytes 4-7 give the number of bytes after byte 7. For a read that is 34 - 8 = 26,
            // written as 0x1A. Bytes 20 and 23 take Server[3] and Client[3] from the handshake
            // reply.
            finsHeade1[0] = 0x46;
            finsHeade1[1] = 0x49;
            finsHeade1[2] = 0x4E;
            finsHeade1[3] = 0x53;
            finsHeade1[4] = 0x00;
            finsHeade1[5] = 0x00;
            finsHeade1[6] = 0x00;
            finsHeade1[7] = 0x1A;
            finsHeade1[8] = 0x00;
            finsHeade1[9] = 0x00;
            finsHeade1[10] = 0x00;
            finsHeade1[11] = 0x02;
            finsHeade1[12] = 0x00;
            finsHeade1[13] = 0x00;
            finsHeade1[14] = 0x00;
            finsHeade1[15] = 0x00;

            finsHeade1[16] = 0x80;
            finsHeade1[17] = 0x00;
            finsHeade1[18] = 0x02;
            finsHeade1[19] = 0x00;
            finsHeade1[20] = Server[3];
            finsHeade1[21] = 0x00;
            finsHeade1[22] = 0x00;
            finsHeade1[23] = Client[3];
            finsHeade1[24] = 0x00;

            // Read and write frames differ in bytes 25-27 only at byte 27, which is 0x01 here and
            // 0x02 in the write builders.
            finsHeade1[25] = 0x15;
            finsHeade1[26] = 0x01;
            finsHeade1[27] = 0x01;

            // Then come the area, the start and the count. The area is the BlockType as one byte,
            // the start address is big-endian in bytes 29-30 with byte 31 zero, and the count is
            // big-endian in bytes 32-33. For example, addr 300 gives 0x01 0x2C.
            finsHeade1[28] = (byte)type;
            finsHeade1[29] = (byte)((addr >> 8) & 0xFF);
            finsHeade1[30] = (byte)(addr & 0xFF);
            finsHeade1[31] = 0x00;
            finsHeade1[32] = (byte)((len >> 8) & 0xFF);
            finsHeade1[33] = (byte)(len & 0xFF);

            msock.Send(finsHeade1, SocketFlags.None);
            // The reply is taken as a 30-byte header followed by len data bytes, all read with one
            // Receive.
            byte[] result = new byte[len + 30];

            msock.Receive(result);

            bool good = true;

            // Byte 15 goes to RaiseException only when byte 11 of the reply equals 0x03; any other
            // value there skips that check.
            if (result[11] == 0x03)
                good = RaiseException(result[15]);

            if (good)
            {
                T[] memory = new T[len];

                // Data starts at offset 30, after the end code at 28-29. It goes into a temporary
                // array first, so data stays untouched unless the end code is zero.
                Array.Copy(result, 30, memory, 0, len);

                if (RaiseEndCodeException(result[28], result[29]))
                {
                    // data must hold at least len elements; Read passes 200-element arrays.
                    for (int i = 0; i < len; i++)
                    {
                        data[i] = memory[i];
                    }
                }
            }
        }

        // Read Value - Float
        private void ReadBlock_float(BlockType type, ushort addr, ushort len, ref float[] data)
        {
            // Read
            byte[] finsHeade1 = new byte[34];
            finsHeade1[0] = 0x46;
            finsHeade1[1] = 0x49;
            finsHeade1[2] = 0x4E;
            finsHeade1[3] = 0x53;
            finsHeade1[4] = 0x00;
            finsHeade1[5] = 0x00;
            finsHeade1[6] = 0x00;
            finsHeade1[7] = 0x1A;
            finsHeade1[8] = 0x00;
            finsHeade1[9] = 0x00;
            finsHeade1[10] = 0x00;
            finsHeade1[11] = 0x02;
            finsHeade1[12] = 0x00;
            finsHeade1[13] = 0x00;
            finsHeade1[14] = 0x00;
            finsHeade1[15] = 0x00;

            finsHeade1[16] = 0x80;
            finsHeade1[17] = 0x00;
            finsHeade1[18] = 0x02;
            finsHeade1[19] = 0x00;
            finsHeade1[20] = Server[3];
            finsHeade1[21] = 0x00;
            finsHeade1[22] = 0x00;
            finsHeade1[23] = Client[3];
            finsHeade1[24] = 0x00;

            finsHeade1[25] = 0x15;
            finsHeade1[26] = 0x01;
            finsHeade1[27] = 0x01;

            finsHeade1[28] = (byte)type;
            finsHeade1[29] = (byte)((addr >> 8) & 0xFF);
            finsHeade1[30] = (byte)(addr & 0xFF);
            finsHeade1[31] = 0x00;

            // Each float spans two count units of two bytes, so the request asks for len * 2. For
            // len 10 that is 20 units, and the reply carries 40 data bytes after the 30-byte
            // header in a 71-byte buffer.
            int tmp = len * 2;
            finsHeade1[32] = (byte)((tmp >> 8) & 0xFF);
            finsHeade1[33] = (byte)(tmp & 0xFF);

            msock.Send(finsHeade1, SocketFlags.None);
            byte[] result = new byte[len * 4 + 31];

            msock.Receive(result);

            bool good = true;

            if (result[11] == 0x03)
                good = RaiseException(result[15]);

            if (good)
            {
                // Floats are written into data only after both status checks pass; otherwise data
                // keeps its earlier values, which in Read are zeros.
                if (RaiseEndCodeException(result[28], result[29]))
                {
                    byte[] memory = new byte[4];

                    for (int i = 0; i < len; i++)
                    {
                        // Within each 4-byte group the two byte pairs are each swapped before
                        // conversion. Wire bytes 00 00 3F 80 become 00 00 80 3F, which
                        // BitConverter.ToSingle reads as 1.0f on a little-endian machine.
                        memory[0] = result[30 + i * 4 + 1];
                        memory[1] = result[30 + i * 4 + 0];
                        memory[2] = result[30 + i * 4 + 3];
                        memory[3] = result[30 + i * 4 + 2];
                        //Byte to float
                        data[i] = System.BitConverter.ToSingle(memory, 0);
                    }
                }
            }
        }

        // Write
        private void WriteBlock_Byte(BlockType type, ushort addr, ushort len, byte[] data)
        {
            // The frame is the 34-byte command header followed by len payload bytes taken from the
            // start of data, which must hold at least len bytes.
            byte[] finsHeader2 = new byte[34 + len];
            finsHeader2[0] = 0x46;
            finsHeader2[1] = 0x49;
            finsHeader2[2] = 0x4E;
            finsHeader2[3] = 0x53;

            // Bytes 6-7 count the bytes after byte 7: 26 header bytes plus the payload. For len 16
            // that is 42, sent as 0x00 0x2A.
            int tmpTotal = 26 + len;
            finsHeader2[4] = 0x00;
            finsHeader2[5] = 0x00;
            finsHeader2[6] = (byte)((tmpTotal >> 8) & 0xFF);
            finsHeader2[7] = (byte)(tmpTotal & 0xFF);
            finsHeader2[8] = 0x00;
            finsHeader2[9] = 0x00;
            finsHeader2[10] = 0x00;
            finsHeader2[11] = 0x02;
            finsHeader2[12] = 0x00;
            finsHeader2[13] = 0x00;
            finsHeader2[14] = 0x00;
            finsHeader2[15] = 0x00;

            finsHeader2[16] = 0x80;
            finsHeader2[17] = 0x00;
            finsHeader2[18] = 0x02;
            finsHeader2[19] = 0x00;
            finsHeader2[20] = Server[3];
            finsHeader2[21] = 0x00;
            finsHeader2[22] = 0x00;
            finsHeader2[23] = Client[3];
            finsHeader2[24] = 0x00;

            finsHeader2[25] = 0x15;
            finsHeader2[26] = 0x01;
            // Byte 27 is 0x02 in every write frame where the read frames use 0x01; the rest of the
            // header is built as in ReadBlock.
            finsHeader2[27] = 0x02;

            finsHeader2[28] = (byte)type;
            finsHeader2[29] = (byte)((addr >> 8) & 0xFF);
            finsHeader2[30] = (byte)(addr & 0xFF);
            finsHeader2[31] = 0x00;
            finsHeader2[32] = (byte)((len >> 8) & 0xFF);
            finsHeader2[33] = (byte)(len & 0xFF);

            for (int i = 0; i < len; i++)
            {
                finsHeader2[34 + i] = data[i];
            }

            msock.Send(finsHeader2, SocketFlags.None);
            // The reply is examined only for its status bytes at 11, 15, 28 and 29; no data is
            // taken from it.
            byte[] resp = new byte[len + 34];

            msock.Receive(resp);

            bool good = true;

            if (resp[11] == 0x03)
                good = RaiseException(resp[15]);

            if (good)
            {
                // The result is discarded; the call matters only because a non-zero end code
                // clears _isOpened.
                if (RaiseEndCodeException(resp[28], resp[29]))
                {
                }
            }
        }

        // Write - Float
        private void WriteBlock_float(BlockType type, ushort addr, ushort len, float[] data)
        {
            // Builds the same frame as WriteBlock_hex: four payload bytes per float, the count
            // field set to len * 2 and the length field to 26 + len * 4.
            byte[] finsHeader2 = new byte[34 + len * 4];
            finsHeader2[0] = 0x46;
            finsHeader2[1] = 0x49;
            finsHeader2[2] = 0x4E;
            finsHeader2[3] = 0x53;

            int tmpTotal = 26 + len * 4;
            finsHeader2[4] = 0x00;
            finsHeader2[5] = 0x00;
            finsHeader2[6] = (byte)((tmpTotal >> 8) & 0xFF);
            finsHeader2[7] = (byte)(tmpTotal & 0xFF);
            finsHeader2[8] = 0x00;
            finsHeader2[9] = 0x00;
            finsHeader2[10] = 0x00;
            finsHeader2[11] = 0x02;
            finsHeader2[12] = 0x00;
            finsHeader2[13] = 0x00;
            finsHeader2[14] = 0x00;
            finsHeader2[15] = 0x00;

            finsHeader2[16] = 0x80;
            finsHeader2[17] = 0x00;
            finsHeader2[18] = 0x02;
            finsHeader2[19] = 0x00;
            finsHeader2[20] = Server[3];
            finsHeader2[21] = 0x00;
            finsHeader2[22] = 0x00;
            finsHeader2[23] = Client[3];
            finsHeader2[24] = 0x00;

            finsHeader2[25] = 0x15;
            finsHeader2[26] = 0x01;
            finsHeader2[27] = 0x02;

            finsHeader2[28] = (byte)type;
            finsHeader2[29] = (byte)((addr >> 8) & 0xFF);
            finsHeader2[30] = (byte)(addr & 0xFF);
            finsHeader2[31] = 0x00;

            int tmp = len * 2;
            finsHeader2[32] = (byte)((tmp >> 8) & 0xFF);
            finsHeader2[33] = (byte)(tmp & 0xFF);

            // Each float goes through BitConverter.GetBytes with its byte pairs swapped, the
            // inverse of ReadBlock_float. On a little-endian machine 1.0f gives 00 00 80 3F and is
            // sent as 00 00 3F 80. A failure here, such as data shorter than len, is logged and
            // rethrown.
            try
            {
                for (int i = 0; i < len; i++)
                {
                    byte[] temp = BitConverter.GetBytes(data[i]);
                    finsHeader2[34 + i * 4 + 0] = temp[1];
                    finsHeader2[34 + i * 4 + 1] = temp[0];
                    finsHeader2[34 + i * 4 + 2] = temp[3];
                    finsHeader2[34 + i * 4 + 3] = temp[2];
                }
            }
            catch (Exception exp)
            { LOG.Write(exp); throw; }


            msock.Send(finsHeader2, SocketFlags.None);
            byte[] resp = new byte[len * 4 + 31];

            msock.Receive(resp);

            bool good = true;

            if (resp[11] == 0x03)
                good = RaiseException(resp[15]);

            if (good)
            {
                if (RaiseEndCodeException(resp[28], resp[29]))
                {
                }
            }
        }

        // Write
        private void WriteBlock_hex(BlockType type, ushort addr, ushort len, float[] data)
        {
            // Write uses this for the AO block, with len set to _aoLength and data set to the AO
            // array, which must hold at least len floats.
            byte[] finsHeader2 = new byte[34 + len * 4];
            finsHeader2[0] = 0x46;
            finsHeader2[1] = 0x49;
            finsHeader2[2] = 0x4E;
            finsHeader2[3] = 0x53;

            // For len 8 the frame is 34 + 32 = 66 bytes, the length field is 26 + 32 = 58 (0x00
            // 0x3A) and the count field is 16.
            int tmpTotal = 26 + len * 4;
            finsHeader2[4] = 0x00;
            finsHeader2[5] = 0x00;
            finsHeader2[6] = (byte)((tmpTotal >> 8) & 0xFF);
            finsHeader2[7] = (byte)(tmpTotal & 0xFF);
            finsHeader2[8] = 0x00;
            finsHeader2[9] = 0x00;
            finsHeader2[10] = 0x00;
            finsHeader2[11] = 0x02;
            finsHeader2[12] = 0x00;
            finsHeader2[13] = 0x00;
            finsHeader2[14] = 0x00;
            finsHeader2[15] = 0x00;

            finsHeader2[16] = 0x80;
            finsHeader2[17] = 0x00;
            finsHeader2[18] = 0x02;
            finsHeader2[19] = 0x00;
            finsHeader2[20] = Server[3];
            finsHeader2[21] = 0x00;
            finsHeader2[22] = 0x00;
            finsHeader2[23] = Client[3];
            finsHeader2[24] = 0x00;

            finsHeader2[25] = 0x15;
            finsHeader2[26] = 0x01;
            finsHeader2[27] = 0x02;

            finsHeader2[28] = (byte)type;
            finsHeader2[29] = (byte)((addr >> 8) & 0xFF);
            finsHeader2[30] = (byte)(addr & 0xFF);
            finsHeader2[31] = 0x00;

            int tmp = len * 2;
            finsHeader2[32] = (byte)((tmp >> 8) & 0xFF);
            finsHeader2[33] = (byte)(tmp & 0xFF);

            // A failure while packing the floats is logged here and rethrown, so Write logs it
            // again and then closes the connection.
            try
            {
                for (int i = 0; i < len; i++)
                {
                    // Same pair swap as WriteBlock_float, so a value read back by ReadBlock_float
                    // gives the original float.
                    byte[] temp = BitConverter.GetBytes(data[i]);
                    finsHeader2[34 + i * 4 + 0] = temp[1];
                    finsHeader2[34 + i * 4 + 1] = temp[0];
                    finsHeader2[34 + i * 4 + 2] = temp[3];
                    finsHeader2[34 + i * 4 + 3] = temp[2];
                }
            }
            catch (Exception exp)
            { LOG.Write(exp); throw; }


            msock.Send(finsHeader2, SocketFlags.None);
            // The reply buffer is sized as in ReadBlock_float, but only its status bytes are
            // checked.
            byte[] resp = new byte[len * 4 + 31];

            msock.Receive(resp);

            bool good = true;

            if (resp[11] == 0x03)
                good = RaiseException(resp[15]);

            if (good)
            {
                if (RaiseEndCodeException(resp[28], resp[29]))
                {
                }
            }
        }

        /// <summary>
        /// Builds the 20-byte opening frame: the same four-byte prefix as the block frames, byte 7
        /// set to 12 as the count of bytes after byte 7, and all other bytes zero. Open sends it
        /// once per connection.
        /// </summary>
        private byte[] HandShake()
        {
            byte[] finsHeader1 = new byte[20];
            finsHeader1[0] = 0x46;
            finsHeader1[1] = 0x49;
            finsHeader1[2] = 0x4E;
            finsHeader1[3] = 0x53;

            finsHeader1[4] = 0x00;
            finsHeader1[5] = 0x00;
            finsHeader1[6] = 0x00;

            finsHeader1[7] = 0x0C;

            finsHeader1[8] = 0x00;
            finsHeader1[9] = 0x00;
            finsHeader1[10] = 0x00;
            finsHeader1[11] = 0x00;
            finsHeader1[12] = 0x00;
            finsHeader1[13] = 0x00;
            finsHeader1[14] = 0x00;
            finsHeader1[15] = 0x00;

            finsHeader1[16] = 0x00;
            finsHeader1[17] = 0x00;
            finsHeader1[18] = 0x00;
            finsHeader1[19] = 0x00;
            return finsHeader1;
        }

        /// <summary>
        /// Returns true only for code 0. Codes 1-3 and any other value take the same path, clearing
        /// _isOpened and returning false, so the texts only label the cases.
        /// </summary>
        private bool RaiseException(byte Code)
        {
            switch (Code)
            {
                case 0x00: return true;
                case 0x01:
                    RaiseException("the head is not 'FINS'");
                    break;
                case 0x02:
                    RaiseException("the data length is too long");
                    break;
                case 0x03:
                    RaiseException("the command is not supported");
                    break;
                default:
                    RaiseException("unknown exception");
                    break;
            }
            return false;
        }

        /// <summary>
        /// The message is not stored, logged or thrown. The only effect is marking the device
        /// closed, which Read and Write then report through their return values.
        /// </summary>
        private void RaiseException(string message)
        {
            _isOpened = false;
        }

        /// <summary>
        /// Only the pair 0x00, 0x00 returns true, and every other pair, listed or not, ends at the
        /// final call and returns false. A listed pair such as 0x11, 0x03 calls RaiseException
        /// twice, once with its own text and once with "unknown exception", with the same effect
        /// either way.
        /// </summary>
        private bool RaiseEndCodeException(byte Main, byte Sub)
        {
            switch (Main)
            {
                case 0x00:
                    switch (Sub)
                    {
                        case 0x0: return true;
                        case 0x1: RaiseException("service canceled"); break;
                    }
                    break;
                case 0x01:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("local node not in network"); break;
                        case 0x2: RaiseException("token timeout"); break;
                        case 0x3: RaiseException("retries failed"); break;
                        case 0x4: RaiseException("too many send frames"); break;
                        case 0x5: RaiseException("node address range error"); break;
                        case 0x6: RaiseException("node address duplication"); break;
                    }
                    break;
                case 0x02:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("destination node not in network"); break;
                        case 0x2: RaiseException("unit missing"); break;
                        case 0x3: RaiseException("third node missing"); break;
                        case 0x4: RaiseException("destination node busy"); break;
                        case 0x5: RaiseException("response timeout"); break;
                    }
                    break;
                case 0x03:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("communications controller error"); break;
                        case 0x2: RaiseException("CPU unit error"); break;
                        case 0x3: RaiseException("controller error"); break;
                        case 0x4: RaiseException("unit number error"); break;
                    }
                    break;
                case 0x04:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("undefined command"); break;
                        case 0x2: RaiseException("not supported by model/version"); break;
                    }
                    break;
                case 0x05:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("destination address setting error"); break;
                        case 0x2: RaiseException("no routing tables"); break;
                        case 0x3: RaiseException("routing table error"); break;
                        case 0x4: RaiseException("too many relays"); break;
                    }
                    break;
                case 0x10:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("command too long"); break;
                        case 0x2: RaiseException("command too short"); break;
                        case 0x3: RaiseException("elements/data don't match"); break;
                        case 0x4: RaiseException("command format error"); break;
                        case 0x5: RaiseException("header error"); break;
                    }
                    break;
                case 0x11:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("area classification missing"); break;
                        case 0x2: RaiseException("access size error"); break;
                        case 0x3: RaiseException("address range error"); break;
                        case 0x4: RaiseException("address range exceeded"); break;
                        case 0x6: RaiseException("program missing"); break;
                        case 0x9: RaiseException("relational error"); break;
                        case 0xA: RaiseException("duplicate data access"); break;
                        case 0xB: RaiseException("response too long"); break;
                        case 0xC: RaiseException("parameter error"); break;
                    }
                    break;
                case 0x20:
                    switch (Sub)
                    {
                        case 0x2: RaiseException("protected"); break;
                        case 0x3: RaiseException("table missing"); break;
                        case 0x4: RaiseException("data missing"); break;
                        case 0x5: RaiseException("program missing"); break;
                        case 0x6: RaiseException("file missing"); break;
                        case 0x7: RaiseException("data mismatch"); break;
                    }
                    break;
                case 0x21:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("read-only"); break;
                        case 0x2: RaiseException("protected , cannot write data link table"); break;
                        case 0x3: RaiseException("cannot register"); break;
                        case 0x5: RaiseException("program missing"); break;
                        case 0x6: RaiseException("file missing"); break;
                        case 0x7: RaiseException("file name already exists"); break;
                        case 0x8: RaiseException("cannot change"); break;
                    }
                    break;
                case 0x22:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("not possible during execution"); break;
                        case 0x2: RaiseException("not possible while running"); break;
                        case 0x3: RaiseException("wrong PLC mode"); break;
                        case 0x4: RaiseException("wrong PLC mode"); break;
                        case 0x5: RaiseException("wrong PLC mode"); break;
                        case 0x6: RaiseException("wrong PLC mode"); break;
                        case 0x7: RaiseException("specified node not polling node"); break;
                        case 0x8: RaiseException("step cannot be executed"); break;
                    }
                    break;
                case 0x23:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("file device missing"); break;
                        case 0x2: RaiseException("memory missing"); break;
                        case 0x3: RaiseException("clock missing"); break;
                    }
                    break;
                case 0x24:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("table missing"); break;
                    }
                    break;
                case 0x25:
                    switch (Sub)
                    {
                        case 0x2: RaiseException("memory error"); break;
                        case 0x3: RaiseException("I/O setting error"); break;
                        case 0x4: RaiseException("too many I/O points"); break;
                        case 0x5: RaiseException("CPU bus error"); break;
                        case 0x6: RaiseException("I/O duplication"); break;
                        case 0x7: RaiseException("CPU bus error"); break;
                        case 0x9: RaiseException("SYSMAC BUS/2 error"); break;
                        case 0xA: RaiseException("CPU bus unit error"); break;
                        case 0xD: RaiseException("SYSMAC BUS No. duplication"); break;
                        case 0xF: RaiseException("memory error"); break;
                        case 0x10: RaiseException("SYSMAC BUS terminator missing"); break;
                    }
                    break;
                case 0x26:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("no protection"); break;
                        case 0x2: RaiseException("incorrect password"); break;
                        case 0x4: RaiseException("protected"); break;
                        case 0x5: RaiseException("service already executing"); break;
                        case 0x6: RaiseException("service stopped"); break;
                        case 0x7: RaiseException("no execution right"); break;
                        case 0x8: RaiseException("settings required before execution"); break;
                        case 0x9: RaiseException("necessary items not set"); break;
                        case 0xA: RaiseException("number already defined"); break;
                        case 0xB: RaiseException("error will not clear"); break;
                    }
                    break;
                case 0x30:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("no access right"); break;
                    }
                    break;
                case 0x40:
                    switch (Sub)
                    {
                        case 0x1: RaiseException("service aborted"); break;
                    }
                    break;
            }

            RaiseException("unknown exception");
            return false;
        }


        /// <summary>
        /// Unlike the other members, these overloads throw even when the address is empty; callers
        /// must use Read&lt;T&gt;() and Write&lt;T&gt;(T) instead.
        /// </summary>
        public object Read<T>(string type)
        {
            throw new NotSupportedException();
        }

        public bool Write<T>(string type, T buffer)
        {
            throw new NotSupportedException();
        }

        public System.Collections.Generic.List<string> GetTypes()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The type argument is ignored. With an empty address this reports true, matching what
        /// Open returns in that mode.
        /// </summary>
        public bool IsOpen(string type)
        {
            if (string.IsNullOrEmpty(_ip))
            {
                return true;
            }

            return IsOpened;
        }

        /// <summary>
        /// The type argument is ignored, and the call forwards to Open(), which repeats the
        /// empty-address check.
        /// </summary>
        public bool Open(string type)
        {
            if (string.IsNullOrEmpty(_ip))
            {
                return true;
            }
            return Open();
        }

        /// <summary>
        /// The type argument is ignored; with an address set, this only forwards to Close().
        /// </summary>
        public void Close(string type)
        {
            if (string.IsNullOrEmpty(_ip))
            {
                return;
            }
            Close();
        }
    }
}
