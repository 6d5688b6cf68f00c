/*
 * Speaks the config-mode protocol of a Radiocrafts module. The module sends the '>' prompt to show
 * it is ready, each command goes out as bytes, and the module sends the prompt again when the
 * command is done. WaitForPromt must see the first prompt before GetSID or SetSID is called. Each
 * of those waits for its own closing prompt through ExpectPromt, so calls can follow one another
 * on the one open stream. Failures throw exceptions, except in WaitForPromt, which returns false.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace RadiocraftsConfigLib
{
    /// <summary>
    /// Talks to a Radiocrafts module in config mode over a TCP connection that passes its bytes
    /// to and from the module's serial port unchanged.
    /// </summary>
    public class RadiocraftsConfig
    {
        /// <summary>Bytes of the configuration memory that the '0' command sends.</summary>
        public const int CONFIG_MEMORY_SIZE = 128;
        /// <summary>Address of the SID's first byte; its four bytes stand most significant first.</summary>
        public const byte SID_ADDRESS = 0x1A;
        public const byte PROMT = (byte)'>';
        const int ANSWER_TIMEOUT_MS = 2000;

        readonly TcpClient _Client;
        readonly NetworkStream _Stream;

        public RadiocraftsConfig(System.Net.IPEndPoint endPoint)
        {
            _Client = new TcpClient();
            _Client.Connect(endPoint);
            _Stream = _Client.GetStream();
        }

        public bool WaitForPromt(int timeoutMs)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            try
            {
                int b;
                do
                {
                    // The timeout is worked out again from the time left before each byte, so
                    // bytes that come before the prompt don't lengthen the whole wait. With 2000
                    // ms and one stray byte after 1500 ms, the next read gets about 500 ms.
                    int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0) return false;
                    _Stream.ReadTimeout = left;
                    b = _Stream.ReadByte();
                }
                while (b >= 0 && b != PROMT);
                // A result of -1 means the connection closed. A read that times out throws
                // IOException, which the catch below turns into false.
                return b == PROMT;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        public uint GetSID()
        {
            _Stream.WriteByte((byte)'0');
            byte[] memory = new byte[CONFIG_MEMORY_SIZE];
            _Stream.ReadTimeout = ANSWER_TIMEOUT_MS;
            for (int n = 0, read; n < memory.Length; n += read)
            {
                read = _Stream.Read(memory, n, memory.Length - n);
                if (read == 0) throw new Exception("Connection closed by repeater!");
            }
            ExpectPromt();
            // Most significant byte first: bytes 12 34 56 78 at 0x1A to 0x1D give 0x12345678.
            return (uint)(memory[SID_ADDRESS] << 24 | memory[SID_ADDRESS + 1] << 16 | memory[SID_ADDRESS + 2] << 8 | memory[SID_ADDRESS + 3]);
        }

        public void SetSID(uint sid)
        {
            // Each SID byte is sent as an address and value pair, the most significant byte to
            // 0x1A. The 0xFF ends the list of pairs.
            byte[] command = { (byte)'M', SID_ADDRESS, (byte)(sid >> 24), SID_ADDRESS + 1, (byte)(sid >> 16), SID_ADDRESS + 2, (byte)(sid >> 8), SID_ADDRESS + 3, (byte)sid, 0xFF };
            _Stream.Write(command, 0, command.Length);
            ExpectPromt();
        }

        void ExpectPromt()
        {
            if (!WaitForPromt(ANSWER_TIMEOUT_MS)) throw new Exception("Did not receive promt from repeater!");
        }

        public void ExitConfigMode(int timeoutMs)
        {
            _Stream.WriteByte((byte)'X');
            Thread.Sleep(timeoutMs);
        }

        public void Close()
        {
            _Client.Close();
        }
    }
}
