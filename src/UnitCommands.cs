/*
 * Connect opens the single TcpClient, closing any earlier one first; UnitSend writes each request
 * and reads its answer on that client; Disconnect closes it. Client and ClientIP are the shared
 * state. Any send error closes the connection, so every later UnitSend returns null until Connect
 * succeeds again.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Sockets;

namespace AMP1_16_M
{
    /// <summary>
    /// Sends commands to the selected unit over one held TCP connection. A request is the command
    /// byte, a 2-byte little-endian payload length and the payload; the answer is the command
    /// byte, a 4-byte little-endian length and the data. An empty answer means refused.
    /// </summary>
    public class UnitCommands
    {
        public enum teTcpCommands : byte
        {
            TCP_GET_VERSION_INFO = 1,
            TCP_GET_IP = 2,
            TCP_GET_UNIT_NAME = 3,
            TCP_GET_UNIT_MODE = 4,
            TCP_SET_UNIT_MODE = 5,
            TCP_GET_BOOTLOADER_VERSION = 6,
            TCP_MANAGER_VERSION = 7,
            TCP_READ_GRAPHICS_FPGA_FLASH = 8,
            TCP_READ_MAIN_FPGA_FLASH = 9,
            TCP_READ_PIC_PROGRAM_FLASH = 10,
            TCP_READ_PIC_BL_INSTALLER = 11
        }

        /// <summary>
        /// Read once, when the type is first used; a missing or non-numeric UnitTcpPort setting
        /// makes that first use throw.
        /// </summary>
        private static readonly int TcpPort = int.Parse(ConfigurationManager.AppSettings["UnitTcpPort"]);
        private readonly LogFile Logging;
        private TcpClient Client;
        private string ClientIP;

        public UnitCommands(LogFile logging)
        {
            Logging = logging;
        }

        /// <summary>
        /// The address of the connected unit, null when there is no connection.
        /// </summary>
        public string ConnectedIP
        {
            // Connected reports the state of the last socket operation, so it can stay true for a
            // while after the unit goes away; Disconnect does not clear ClientIP, and this check
            // hides it.
            get { return (Client != null && Client.Connected) ? ClientIP : null; }
        }

        public bool Connect(string ip)
        {
            Disconnect();
            try
            {
                Client = new TcpClient();
                // Each Read or Write on the stream gives up after 5 seconds with an IOException,
                // which UnitSend catches.
                Client.ReceiveTimeout = 5000;
                Client.SendTimeout = 5000;
                Client.Connect(ip, TcpPort);
                ClientIP = ip;
                Logging.WriteToLog(" - Connected to " + ip);
                return true;
            }
            catch (Exception Ex)
            {
                Logging.WriteToLog(" - Unable to connect to " + ip + ".  Details: ");
                Logging.LogError(Ex);
                Disconnect();
                return false;
            }
        }

        public void Disconnect()
        {
            if (Client != null)
            {
                Client.Close();
                Client = null;
                Logging.WriteToLog(" - Disconnected from " + ClientIP);
            }
        }

        public byte[] UnitSend(teTcpCommands command)
        {
            return UnitSend(command, new byte[0]);
        }

        /// <summary>
        /// Returns the answer's data, or null when the unit refuses, times out or the socket fails.
        /// </summary>
        public byte[] UnitSend(teTcpCommands command, byte[] payload)
        {
            if (ConnectedIP == null)
            {
                Logging.WriteToLog(" - Not connected to a unit: " + command + " not sent.");
                return null;
            }
            try
            {
                NetworkStream Stream = Client.GetStream();
                byte[] Request = new byte[3 + payload.Length];
                Request[0] = (byte)command;
                // For a 2-byte payload the request is 5 bytes: command, 2, 0, then the payload;
                // the ushort cast keeps only the low 16 bits of the length.
                BitConverter.GetBytes((ushort)payload.Length).CopyTo(Request, 1);
                payload.CopyTo(Request, 3);
                Stream.Write(Request, 0, Request.Length);

                byte[] Header = ReadExactly(Stream, 5);
                // A zero length reads nothing and gives an empty array, which the check below
                // treats as a refusal; a negative length throws and lands in the catch.
                byte[] Data = ReadExactly(Stream, BitConverter.ToInt32(Header, 1));
                // The data is read before this check even when the echoed command differs, so the
                // stream stays aligned for the next request.
                if (Header[0] != (byte)command || Data.Length == 0)
                {
                    Logging.WriteToLog(" - Unit refused " + command);
                    return null;
                }
                return Data;
            }
            catch (Exception Ex)
            {
                Logging.WriteToLog(" - " + command + " failed.  Details: ");
                Logging.LogError(Ex);
                // After a failure the stream may be left partway through an answer, so the
                // connection is closed rather than reused.
                Disconnect();
                return null;
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] Buffer = new byte[count];
            // Read may return fewer bytes than asked, so this loops until count bytes are in; a
            // return of 0 means the unit closed its side.
            for (int Got = 0, n; Got < count; Got += n)
            {
                n = stream.Read(Buffer, Got, count - Got);
                if (n == 0)
                {
                    throw new IOException("The unit closed the connection.");
                }
            }
            return Buffer;
        }
    }
}
