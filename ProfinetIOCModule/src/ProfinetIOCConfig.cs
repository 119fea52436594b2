using System;
using System.Linq;

namespace ProfinetIOCModule
{
    public struct ProfinetIOCConfig
    {
        public byte[] AdapterMacAddr;
        public string HwConfigPath;
        public int Period; // in milliseconds
        public bool BigEndian;

        /// <summary>
        /// Gets a byte array repesenting a whole MAC address from a string of delimited hex digits.
        /// </summary>
        /// <param name="adapterMacAddr">The delimited hex digits</param>
        /// <returns></returns>
        public static byte[] GetMacFromString(string adapterMacAddr)
        {
            string[] macParts;
            byte[] macBytes;

            if (adapterMacAddr.Split('-').Length == 6)
                macParts = adapterMacAddr.Split('-');
            else if (adapterMacAddr.Split(':').Length == 6)
                macParts = adapterMacAddr.Split(':');
            else
                throw new ArgumentException("MAC address has to be a 6-tuple of hex numbers separated by dashes (-) or commas (:).");

            macBytes = macParts.Select(x => Convert.ToByte(x, 16)).ToArray();

            return macBytes;
        }
    }
}
