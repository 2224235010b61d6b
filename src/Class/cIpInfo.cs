using System;
using System.Net;

namespace AMP1_16_M.Class
{
    /// <summary>
    /// A unit's IP address and mask.
    /// </summary>
    public class cIpInfo
    {
        public string IP;
        public string Mask;

        /// <summary>
        /// The address then the mask, four bytes each, least-significant byte first.
        /// </summary>
        public byte[] BytesLsoFirst
        {
            set
            {
                IP = FromLsoFirst(value, 0);
                Mask = FromLsoFirst(value, 4);
            }
        }

        private static string FromLsoFirst(byte[] bytes, int start)
        {
            byte[] Address = new byte[4];
            Array.Copy(bytes, start, Address, 0, 4);
            Array.Reverse(Address);
            return new IPAddress(Address).ToString();
        }
    }
}
