/*
 * Uploads one local file to a TFTP server over UDP in octet mode, asking for a larger block size
 * when Settings.BlockSize is not 512. Transfer reads the whole file, sends a write request, then
 * sends numbered DATA packets one at a time. For each packet, exchange resends it until the
 * matching answer arrives or the retries run out. The server's first answer fixes the endpoint
 * that all later DATA packets go to, and only an OACK switches the block size. Progress goes to
 * Settings.OnProgress at most once per ProgressInterval while sending, plus once for the final
 * block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IDTechSDK
{
    /// <summary>
    /// A small TFTP client (RFC 1350, octet mode, with the blksize option of RFC 2348) for the
    /// firmware upload. Transfer blocks until the file is sent, and throws when it fails.
    /// </summary>
    public class TFTPClient
    {
        /// <summary>
        /// Holds the transfer options; a null Settings given to the constructor is replaced by one
        /// with these defaults.
        /// </summary>
        public class Settings
        {
            public const bool DefaultDontFragment = false;
            public const int DefaultResponseTimeout = 2;
            public const int DefaultRetries = 5;
            /// <summary>
            /// Transfer sets the socket's TTL only when Ttl &gt; 0, so the default of -1 leaves the
            /// socket's own TTL in place.
            /// </summary>
            public const short DefaultTtl = -1;

            public EventHandler<ProgressEventArgs> OnProgress;
            public TimeSpan ProgressInterval = TimeSpan.FromMilliseconds(500);
            /// <summary>
            /// Asked for with the blksize option only when it is not 512, and used only if the
            /// server answers with an OACK; otherwise data goes in 512-byte blocks.
            /// </summary>
            public int BlockSize = 512;
            public bool DontFragment = DefaultDontFragment;
            /// <summary>
            /// Becomes the socket's receive timeout in milliseconds, so each attempt waits up to
            /// 2000 ms for an answer by default.
            /// </summary>
            public TimeSpan ResponseTimeout = TimeSpan.FromSeconds(DefaultResponseTimeout);
            /// <summary>
            /// Counts extra sends after the first: with 5, a packet goes out up to 6 times, about
            /// 12 seconds at the default timeout before the transfer is given up.
            /// </summary>
            public int Retries = DefaultRetries;
            public short Ttl = DefaultTtl;
        }

        public class ProgressEventArgs : EventArgs
        {
            /// <summary>
            /// Bytes sent so far and the whole file's length; the two are equal only in the report
            /// for the final block.
            /// </summary>
            public long Transferred { get; private set; }
            public long TransferSize { get; private set; }

            public ProgressEventArgs(long transferred, long transferSize)
            {
                Transferred = transferred;
                TransferSize = transferSize;
            }
        }

        /// <summary>
        /// TFTP opcodes, written big-endian in the first two bytes of each packet.
        /// </summary>
        private const ushort OP_RRQ = 1, OP_WRQ = 2, OP_DATA = 3, OP_ACK = 4, OP_ERROR = 5, OP_OACK = 6;
        private readonly IPEndPoint server;
        private readonly Settings settings;

        public TFTPClient(IPEndPoint server, bool ipv6, Settings settings)
        {
            this.server = server;
            this.settings = settings ?? new Settings();
        }

        /// <summary>Sends localFilename to the server as remoteFilename. Only uploads are made.</summary>
        public void Transfer(string localFilename, string remoteFilename, bool isDownload)
        {
            if (isDownload)
                throw new NotSupportedException("TFTP download is not used");
            byte[] file = File.ReadAllBytes(localFilename);
            using (UdpClient udp = new UdpClient(server.AddressFamily))
            {
                udp.Client.ReceiveTimeout = (int)settings.ResponseTimeout.TotalMilliseconds;
                if (settings.Ttl > 0)
                    udp.Ttl = settings.Ttl;
                int blockSize = 512;
                string option = settings.BlockSize != 512 ? "blksize\0" + settings.BlockSize + "\0" : "";
                // The write request body holds the file name, the mode "octet" and the optional
                // blksize pair, each ended by a zero byte.
                byte[] wrq = packet(OP_WRQ, Encoding.ASCII.GetBytes(remoteFilename + "\0octet\0" + option));
                IPEndPoint peer = server;
                // The request is answered by an OACK or an ACK of block 0. Exchange also points
                // peer at the endpoint that answered, where the rest of the transfer goes.
                byte[] reply = exchange(udp, wrq, ref peer, true, 0);
                if (op(reply) == OP_OACK)
                    blockSize = settings.BlockSize;
                DateTime lastReport = DateTime.MinValue;
                long sent = 0;
                ushort block = 1;
                while (true)
                {
                    // A block shorter than blockSize ends the transfer, so a file whose length is
                    // a multiple of it ends with an empty block: 1024 bytes at 512 give blocks of
                    // 512, 512 and 0.
                    int n = (int)Math.Min(blockSize, file.Length - sent);
                    byte[] data = new byte[4 + n];
                    data[0] = 0; data[1] = (byte)OP_DATA;
                    // The header is opcode 3 and then the block number, both big-endian; block
                    // numbers start at 1.
                    data[2] = (byte)(block >> 8); data[3] = (byte)block;
                    Array.Copy(file, sent, data, 4, n);
                    exchange(udp, data, ref peer, false, block);
                    sent += n;
                    bool last = n < blockSize;
                    // The end (Transferred == TransferSize) is reported once, with the last block.
                    if (settings.OnProgress != null && (last || (sent < file.Length && DateTime.Now - lastReport >= settings.ProgressInterval)))
                    {
                        lastReport = DateTime.Now;
                        settings.OnProgress(this, new ProgressEventArgs(sent, file.Length));
                    }
                    if (last)
                        return;
                    block++;
                }
            }
        }

        /// <summary>
        /// Callers pass only packets of at least two bytes, which exchange checks before returning
        /// one.
        /// </summary>
        private static ushort op(byte[] p)
        {
            return (ushort)((p[0] << 8) | p[1]);
        }

        private static byte[] packet(ushort code, byte[] body)
        {
            byte[] p = new byte[2 + body.Length];
            p[0] = (byte)(code >> 8);
            p[1] = (byte)code;
            Array.Copy(body, 0, p, 2, body.Length);
            return p;
        }

        /// <summary>Sends p until the server acknowledges block (or answers the request), retrying on timeout.</summary>
        private byte[] exchange(UdpClient udp, byte[] p, ref IPEndPoint peer, bool request, ushort block)
        {
            // Each attempt resends p; a receive timeout raises SocketException, which is caught so
            // that the loop sends again.
            for (int attempt = 0; attempt <= settings.Retries; attempt++)
            {
                udp.Send(p, p.Length, peer);
                try
                {
                    while (true)
                    {
                        IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        byte[] r = udp.Receive(ref from);
                        // Packets too short to hold an opcode, and answers that match nothing, are
                        // skipped without resending and wait within the same timeout.
                        if (r.Length < 2)
                            continue;
                        if (op(r) == OP_ERROR)
                            throw new IOException("TFTP error: " + Encoding.ASCII.GetString(r, 4, Math.Max(0, r.Length - 5)));
                        if (request && (op(r) == OP_OACK || (op(r) == OP_ACK && r.Length >= 4 && r[2] == 0 && r[3] == 0)))
                        {
                            peer = from;
                            return r;
                        }
                        if (!request && op(r) == OP_ACK && r.Length >= 4 && ((r[2] << 8) | r[3]) == block)
                            return r;
                    }
                }
                catch (SocketException)
                {
                }
            }
            // Reached after Retries + 1 sends without a matching answer.
            throw new IOException("TFTP server did not answer");
        }
    }
}
