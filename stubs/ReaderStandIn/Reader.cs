// STAND-IN: not the reader's firmware. It answers the commands that the SDK's parts send, in the
// reply layouts those parts parse, computing each answer from its own state. Frames both ways
// are a kind byte, a four-byte big-endian length and the payload: the host sends 'C' (answered
// by one 'R') and 'D' (not answered); the stand-in sends 'H' (its mode: 0 HID, 1 KB) on
// connection and 'E' events of its own (01 swipe data, 02 an EMV frame).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace ReaderStandIn
{
    public partial class Reader
    {
        /// <summary>A command handler: the reply to send, or null to send none.</summary>
        public delegate byte[] Handler(byte[] command);

        private readonly List<KeyValuePair<byte[], Handler>> handlers = new List<KeyValuePair<byte[], Handler>>();
        private readonly Dictionary<string, Func<string[], string>> console = new Dictionary<string, Func<string[], string>>();
        private readonly object writeLock = new object();
        private TcpListener listener;
        private TcpClient client;
        private NetworkStream stream;
        private volatile bool running;

        /// <summary>True in KB mode, false in HID mode.</summary>
        public bool KB;
        /// <summary>Every command received, in order.</summary>
        public readonly List<byte[]> Received = new List<byte[]>();

        /// <summary>Builds the reader; each part's file registers its commands in a method named register_*.</summary>
        public Reader(bool kb)
        {
            KB = kb;
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where(m => m.Name.StartsWith("register_")).OrderBy(m => m.Name))
                m.Invoke(this, null);
        }

        public IEnumerable<string> ConsoleCommands { get { return console.Keys; } }

        /// <summary>Answers commands that start with prefix (hex); the longest prefix that fits wins.</summary>
        protected void on(string prefix, Handler handler)
        {
            handlers.Add(new KeyValuePair<byte[], Handler>(Hex.Bytes(prefix), handler));
        }

        /// <summary>Answers commands that start with prefix ahead of the reader's own answer: a test's scripted reply.</summary>
        public void Answer(string prefix, Handler handler)
        {
            handlers.Insert(0, new KeyValuePair<byte[], Handler>(Hex.Bytes(prefix), handler));
        }

        /// <summary>A typed console command; its words after the first are its arguments.</summary>
        protected void onConsole(string name, Func<string[], string> action)
        {
            console[name] = action;
        }

        /// <summary>Runs one typed console command and returns what it prints.</summary>
        public string Command(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Func<string[], string> action;
            if (words.Length == 0 || !console.TryGetValue(words[0], out action))
                return "unknown command";
            return action(words.Skip(1).ToArray());
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            running = true;
            new Thread(acceptLoop) { IsBackground = true, Name = "stand-in accept" }.Start();
        }

        public void Stop()
        {
            running = false;
            listener.Stop();
            Disconnect();
        }

        /// <summary>Drops the host's connection, as a reader does when it restarts.</summary>
        public void Disconnect()
        {
            TcpClient c = client;
            client = null;
            if (c != null)
                c.Close();
        }

        private void acceptLoop()
        {
            while (running)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                Disconnect();
                client = c;
                stream = c.GetStream();
                send((byte)'H', new byte[] { (byte)(KB ? 1 : 0) });
                new Thread(() => readLoop(c)) { IsBackground = true, Name = "stand-in reader" }.Start();
            }
        }

        private void readLoop(TcpClient c)
        {
            try
            {
                NetworkStream s = c.GetStream();
                while (true)
                {
                    byte[] head = readExactly(s, 5);
                    int len = (head[1] << 24) | (head[2] << 16) | (head[3] << 8) | head[4];
                    byte[] payload = readExactly(s, len);
                    lock (Received)
                        Received.Add(payload);
                    byte[] reply = dispatch(payload);
                    if (head[0] == (byte)'C')
                        send((byte)'R', reply ?? new byte[0]);
                }
            }
            catch (Exception)
            {
            }
        }

        private static byte[] readExactly(Stream s, int n)
        {
            byte[] buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = s.Read(buf, got, n - got);
                if (r <= 0)
                    throw new IOException("closed");
                got += r;
            }
            return buf;
        }

        private byte[] dispatch(byte[] command)
        {
            // A P2 frame ('P' '2' major minor length(2) data) is zero-filled to 12 bytes: only its own length counts.
            if (command.Length > 6 && command[0] == 0x50 && command[1] == 0x32 && command.Length > 6 + ((command[4] << 8) | command[5]))
                command = command.Take(6 + ((command[4] << 8) | command[5])).ToArray();
            Handler best = null;
            int bestLen = -1;
            foreach (KeyValuePair<byte[], Handler> h in handlers)
            {
                if (h.Key.Length > bestLen && h.Key.Length <= command.Length && command.Take(h.Key.Length).SequenceEqual(h.Key))
                {
                    best = h.Value;
                    bestLen = h.Key.Length;
                }
            }
            if (best == null)
                return unknownCommand(command);
            return best(command);
        }

        private void send(byte kind, byte[] payload)
        {
            byte[] frame = new byte[5 + payload.Length];
            frame[0] = kind;
            frame[1] = (byte)(payload.Length >> 24);
            frame[2] = (byte)(payload.Length >> 16);
            frame[3] = (byte)(payload.Length >> 8);
            frame[4] = (byte)payload.Length;
            Array.Copy(payload, 0, frame, 5, payload.Length);
            lock (writeLock)
            {
                try { stream.Write(frame, 0, frame.Length); }
                catch (Exception) { }
            }
        }

        /// <summary>Sends an event of the reader's own: kind 01 swipe data, 02 an EMV frame.</summary>
        protected void sendEvent(byte kind, byte[] data)
        {
            byte[] payload = new byte[1 + data.Length];
            payload[0] = kind;
            Array.Copy(data, 0, payload, 1, data.Length);
            send((byte)'E', payload);
        }

        /// <summary>The reply to a command that no part of the reader knows: one byte, 0xFF.</summary>
        private byte[] unknownCommand(byte[] command)
        {
            return new byte[] { 0xFF };
        }
    }

    public static class Hex
    {
        /// <summary>Hex text (spaces allowed) to bytes.</summary>
        public static byte[] Bytes(string hex)
        {
            hex = hex.Replace(" ", "");
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return b;
        }

        public static string Text(byte[] data)
        {
            return string.Concat(data.Select(x => x.ToString("X2")));
        }
    }
}
