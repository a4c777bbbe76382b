// STAND-IN: not the reader's firmware. Firmware update of the KB part (005): the TFTP mode
// command opens a TFTP server (uploads only, octet, blksize option) on this machine at the port
// of the setting TFTPPort; the image sent over the link in blocks (52 46) is kept too.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ReaderStandIn
{
    public partial class Reader
    {
        /// <summary>UDP port of the TFTP server.</summary>
        public int TftpPort = int.Parse(ConfigurationManager.AppSettings["TFTPPort"] ?? "6969");
        /// <summary>The last firmware image received, and its file name.</summary>
        public byte[] FirmwareImage;
        public string FirmwareName;
        private UdpClient tftp;
        private readonly List<byte> linkImage = new List<byte>();

        private void register_tftp()
        {
            // 52 54 00 80, the image's file name (128 bytes): TFTP mode; the server waits for the upload.
            on("5254", cmd =>
            {
                FirmwareName = Encoding.ASCII.GetString(cmd, 4, cmd.Length - 4).TrimEnd('\0');
                try
                {
                    if (tftp == null)
                    {
                        tftp = new UdpClient(new IPEndPoint(IPAddress.Loopback, TftpPort));
                        new Thread(tftpServe) { IsBackground = true, Name = "stand-in TFTP" }.Start();
                    }
                }
                catch (SocketException)
                {
                    return r1Error(cmd, 0x0B01);
                }
                return kbDevR1(cmd, new byte[0]);
            });
            // 52 46, type, block number (2), length (2), data: one block of an image over the link; 00 accepts it.
            on("5246", cmd =>
            {
                int block = (cmd[3] << 8) | cmd[4];
                if (block == 0)
                    linkImage.Clear();
                linkImage.AddRange(new ArraySegment<byte>(cmd, 7, cmd.Length - 7));
                FirmwareImage = linkImage.ToArray();
                return new byte[] { 0x00 };
            });
        }

        /// <summary>Takes one upload (WRQ) after another until the server is closed; a read request gets an error.</summary>
        private void tftpServe()
        {
            try
            {
                while (true)
                {
                    IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = tftp.Receive(ref client);
                    if (request.Length > 2 && request[1] == 2)
                    {
                        try { receiveUpload(request, client); }
                        catch (SocketException) { }
                    }
                    else
                    {
                        byte[] error = Encoding.ASCII.GetBytes("\0\u0005\0\u0004uploads only\0");
                        tftp.Send(error, error.Length, client);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Answers a WRQ from its own port (OACK for blksize, else ACK 0), acknowledges each block and keeps the file.</summary>
        private void receiveUpload(byte[] request, IPEndPoint client)
        {
            string[] fields = Encoding.ASCII.GetString(request, 2, request.Length - 2).Split('\0');
            int blockSize = 512;
            using (UdpClient transfer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                transfer.Client.ReceiveTimeout = 5000;
                if (fields.Length > 3 && fields[2].Equals("blksize", StringComparison.OrdinalIgnoreCase))
                {
                    blockSize = int.Parse(fields[3]);
                    byte[] oack = Encoding.ASCII.GetBytes("\0\u0006blksize\0" + blockSize + "\0");
                    transfer.Send(oack, oack.Length, client);
                }
                else
                    transfer.Send(tftpAck(0), 4, client);
                MemoryStream file = new MemoryStream();
                int expected = 1;
                while (true)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = transfer.Receive(ref from);
                    if (data.Length < 4 || data[1] != 3)
                        continue;
                    int block = (data[2] << 8) | data[3];
                    bool last = false;
                    if (block == (expected & 0xFFFF))
                    {
                        file.Write(data, 4, data.Length - 4);
                        expected++;
                        last = data.Length - 4 < blockSize;
                    }
                    if (last)
                    {
                        FirmwareName = fields[0];
                        FirmwareImage = file.ToArray();
                    }
                    transfer.Send(tftpAck(block), 4, from);
                    if (last)
                        return;
                }
            }
        }

        private static byte[] tftpAck(int block)
        {
            return new byte[] { 0, 4, (byte)(block >> 8), (byte)block };
        }
    }
}
