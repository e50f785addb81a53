/*
 * Derives subnet-related addresses by combining address bytes with a subnet mask byte by byte: OR
 * with the inverted mask gives the broadcast address, AND with the mask gives the network address.
 * Two addresses are treated as in the same subnet when their network addresses under one mask are
 * equal. GetMyIPFor applies that test to every unicast address of every local interface. The
 * remaining helpers order IPv4 addresses octet by octet and expand an IPv4 range into dotted
 * strings.
 */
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

            // Mixing families, such as an IPv4 address with an IPv6 mask, gives arrays of 4 and 16
            // bytes and lands here.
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
        /// The receiver and address are masked with the same subnetMask, so the two must share its
        /// address family or GetNetworkAddress throws.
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
                    // subnet as address, or null when there is none. An IPv6 address has no IPv4
                    // mask to compare with.
                    if ((address.AddressFamily == nic.Address.AddressFamily) && (nic.IPv4Mask != null) && (nic.IPv4Mask.AddressFamily == address.AddressFamily) && IsInSameSubnet(address, nic.Address, nic.IPv4Mask))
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
            // IPAddress.Parse throws FormatException on a malformed string.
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

            // Counts through the addresses as 32-bit numbers, so a range carries over octet
            // boundaries: 192.0.2.255 is followed by 192.0.3.0.
            int index = 0;
            long first = (uint)FormatConvertions.ExtractBigEndianInt32(bfrom, ref index);
            index = 0;
            long last = (uint)FormatConvertions.ExtractBigEndianInt32(bto, ref index);
            for (long ip = first; ip <= last; ip++)
                res.Add((ip >> 24) + "." + (ip >> 16 & 255) + "." + (ip >> 8 & 255) + "." + (ip & 255));

            return res;
        }
    }
}
