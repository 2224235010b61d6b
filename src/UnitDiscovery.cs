using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AMP1_16_M.Class;

namespace AMP1_16_M
{
    /// <summary>
    /// Finds the units on the network: sends one request datagram to the discovery address and
    /// hands each answer that arrives within two seconds on as it comes. An answer is the unit's IP
    /// info (as TCP_GET_IP gives it), its 6-byte MAC, its mode and its padded name.
    /// </summary>
    public class UnitDiscovery
    {
        private static readonly IPEndPoint DiscoveryEndPoint = new IPEndPoint(
            IPAddress.Parse(ConfigurationManager.AppSettings["UnitDiscoveryAddress"]),
            int.Parse(ConfigurationManager.AppSettings["UnitDiscoveryPort"]));
        private readonly LogFile Logging;

        public UnitDiscovery(LogFile logging)
        {
            Logging = logging;
        }

        /// <summary>
        /// Starts a scan on a worker thread; unitFound gets each unit's IP, name, MAC, unit type and
        /// IP mask on that thread.
        /// </summary>
        public void Discover(Action<string[]> unitFound)
        {
            Thread Scan = new Thread(() => Run(unitFound));
            Scan.IsBackground = true;
            Scan.Start();
        }

        private void Run(Action<string[]> unitFound)
        {
            int Found = 0;
            Logging.WriteToLog("");
            Logging.WriteToLog("Scanning for units at " + DiscoveryEndPoint);
            try
            {
                using (UdpClient Udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
                {
                    Udp.EnableBroadcast = true;
                    Udp.Send(new byte[] { 1 }, 1, DiscoveryEndPoint);
                    DateTime End = DateTime.Now.AddSeconds(2);
                    while (DateTime.Now < End)
                    {
                        Udp.Client.ReceiveTimeout = Math.Max(1, (int)(End - DateTime.Now).TotalMilliseconds);
                        IPEndPoint From = null;
                        byte[] Answer;
                        try
                        {
                            Answer = Udp.Receive(ref From);
                        }
                        catch (SocketException)
                        {
                            break;  // Time is up.
                        }
                        if (Answer.Length < 15)
                        {
                            continue;
                        }
                        cIpInfo IpInfo = new cIpInfo();
                        IpInfo.BytesLsoFirst = Answer;
                        string Mac = BitConverter.ToString(Answer, 8, 6);
                        string UnitType = (teUnitMode)Answer[14] == teUnitMode.UNIT_MODE_BOOTLOAD ? "AMP1-16-M Bootloader" : "AMP1-16-M";
                        string Name = Encoding.UTF8.GetString(Answer, 15, Answer.Length - 15).Trim(new char[] { ' ', '\0' });
                        unitFound(new string[] { IpInfo.IP, Name, Mac, UnitType, IpInfo.Mask });
                        Found++;
                    }
                }
            }
            catch (Exception Ex)
            {
                Logging.WriteToLog(" - Unit scan failed.  Details: ");
                Logging.LogError(Ex);
            }
            Logging.WriteToLog(" - Units found: " + Found);
        }
    }
}
