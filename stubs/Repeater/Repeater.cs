// Stand-in for the wireless repeater, a device: it listens on 127.0.0.1 and answers the config
// mode of its Radiocrafts module from a configuration memory of its own. Enter on the console
// presses the config button.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RadiocraftsConfigLib;

namespace Repeater
{
    public class Repeater
    {
        public const uint START_SID = 0x12345678;

        readonly byte[] _Memory = new byte[RadiocraftsConfig.CONFIG_MEMORY_SIZE];
        readonly TcpListener _Listener;
        readonly ManualResetEvent _Connected = new ManualResetEvent(false);
        NetworkStream _Stream;
        bool _ConfigMode;

        public int Port => ((IPEndPoint)_Listener.LocalEndpoint).Port;

        public Repeater(int port)
        {
            // The SID starts from START_SID at every start, and the memory lives only in this
            // process. A real Radiocrafts module keeps its configuration in non-volatile memory.
            for (int i = 0; i < 4; i++) _Memory[RadiocraftsConfig.SID_ADDRESS + i] = (byte)(START_SID >> (24 - 8 * i));
            _Listener = new TcpListener(IPAddress.Loopback, port);
            _Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Puts the module in config mode once a connection is there; it sends the prompt.</summary>
        public void PressConfigButton()
        {
            _Connected.WaitOne();
            _ConfigMode = true;
            _Stream.WriteByte(RadiocraftsConfig.PROMT);
        }

        void Serve()
        {
            while (true)
            {
                using (TcpClient client = _Listener.AcceptTcpClient())
                {
                    NetworkStream stream = _Stream = client.GetStream();
                    _Connected.Set();
                    try
                    {
                        for (int command; (command = stream.ReadByte()) >= 0; )
                        {
                            if (!_ConfigMode) continue;
                            if (command == '0')
                            {
                                stream.Write(_Memory);
                                stream.WriteByte(RadiocraftsConfig.PROMT);
                            }
                            else if (command == 'M')
                            {
                                for (int address; (address = stream.ReadByte()) >= 0 && address != 0xFF; ) _Memory[address] = (byte)stream.ReadByte();
                                stream.WriteByte(RadiocraftsConfig.PROMT);
                            }
                            else if (command == 'X') _ConfigMode = false;
                        }
                    }
                    catch (IOException)
                    {
                    }
                    _Connected.Reset();
                    _ConfigMode = false;
                }
            }
        }

        static void Main(string[] args)
        {
            Repeater repeater = new Repeater(args.Length > 0 ? int.Parse(args[0]) : 5000);
            Console.WriteLine("Repeater stand-in on 127.0.0.1:{0}; Enter presses the config button.", repeater.Port);
            while (Console.ReadLine() != null) repeater.PressConfigButton();
        }
    }
}
