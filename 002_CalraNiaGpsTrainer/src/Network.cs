/*
 * Reports whether the device appears to be on a network by resolving its own host name and
 * checking that the first address returned is not the loopback address 127.0.0.1.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for Network.
	/// </summary>
	public sealed class Network
	{
		private Network()
		{
		}

        public static bool Connected
        {
            get
            {
                try
                {
                    string hostName = Dns.GetHostName();
                    IPHostEntry hostEntry = Dns.GetHostEntry(hostName);
                    IPAddress ipAddress = hostEntry.AddressList[0];
                    return !IPAddress.Parse("127.0.0.1").Equals(ipAddress);
                }
                catch (Exception)
                {
                    // Any failure of the host lookup counts as not connected.
                    return false;
                }
            }
        }



	}
}
