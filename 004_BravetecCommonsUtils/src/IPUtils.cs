using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;

namespace Bravetec.Commons.Utils
{
    public static class IPUtils
    {
        /**
         * Because of .NET inexplicable missing coding even if the word IP is inside the method's name...
         */
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }

            return new IPAddress(broadcastAddress);
        }

        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }

            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Both addresses are masked with the same subnetMask, so the mask length must match both
        /// of them.
        /// </summary>
        public static bool IsInSameSubnet(this IPAddress address2, IPAddress address, IPAddress subnetMask)
        {
            IPAddress network1 = GetNetworkAddress(address, subnetMask);
            IPAddress network2 = GetNetworkAddress(address2, subnetMask);
            return network1.Equals(network2);
        }

        public static IPAddress GetMyIPFor(IPAddress address)
        {
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (var nic in n.GetIPProperties().UnicastAddresses)
                {
                    // Returns the first local unicast address whose IPv4 mask puts it in the same
                    // subnet as address, or null when there is none.
                    if ((address.AddressFamily == nic.Address.AddressFamily) && (nic.IPv4Mask != null) && IsInSameSubnet(address, nic.Address, nic.IPv4Mask))
                    {
                        return nic.Address;
                    }
                }
            }
            return null;
        }

        public static IPAddress[] GetMyIPs()
        {
            return Dns.GetHostAddresses(Dns.GetHostName());
        }

        public static int CompareIPsV4(String ip1, String ip2)
        {
            return CompareIPsV4(IPAddress.Parse(ip1), IPAddress.Parse(ip2));
        }

        /// <summary>
        /// 
        /// IP comparison algorithm
        /// </summary>
        /// <param name="ip1"></param>
        /// <param name="ip2"></param>
        /// <returns>0 if same address</returns>
        public static int CompareIPsV4(IPAddress ip1, IPAddress ip2)
        {
            byte[] b1 = ip1.GetAddressBytes();
            byte[] b2 = ip2.GetAddressBytes();

            // Reads exactly four bytes, so an IPv6 address is compared only on its first four
            // bytes; the sign of the result gives the order.
            for (int i = 0; i < 4; i++)
            {
                if (b1[i] != b2[i]) return b1[i] - b2[i];
            }

            return 0;
        }

        public static List<String> GenerateIPsRange(String from, String to)
        {
            List<String> res = new List<String>();

            byte[] bfrom = IPAddress.Parse(from).GetAddressBytes();
            byte[] bto = IPAddress.Parse(to).GetAddressBytes();

            for (int i1 = bfrom[0]; i1 <= bto[0]; i1++)
                for (int i2 = bfrom[1]; i2 <= bto[1]; i2++)
                    for (int i3 = bfrom[2]; i3 <= bto[2]; i3++)
                        for (int i4 = bfrom[3]; i4 <= bto[3]; i4++)
                            res.Add(i1 + "." + i2 + "." + i3 + "." + i4);

            return res;
        }
    }
}
