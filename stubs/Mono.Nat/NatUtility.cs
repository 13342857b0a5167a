// Stand-in for the project's fork of Mono.Nat (served by no registry), written from its callers in 030
// (DetectExternalDevice, DetectWDExternalDevice, DetectZentaVelExternalDevice): finds UPnP devices on the local
// network with SSDP (an M-SEARCH over UDP) and reads each one's description. When no device answers, Devices
// stays empty. The search goes to the SSDP multicast group unless the program's appSettings key SsdpEndPoint
// names another address:port (the shipped configs name 127.0.0.1).
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Mono.Nat
{
    public interface INetworkDevice
    {
        string GetDeviceIP();
        /// <summary>The device type of its description, in lower case (the callers compare lower-case URNs).</summary>
        string GetDeviceType();
        string GetManufacturer();
        string GetModelName();
    }

    public class NatUtility
    {
        private const int WaitSeconds = 3;
        private readonly string mLogPath;
        private readonly ArrayList mDevices = ArrayList.Synchronized(new ArrayList());

        /// <param name="logDir">Folder of the discovery log (nat.log).</param>
        public NatUtility(string logDir)
        {
            if (!String.IsNullOrEmpty(logDir))
                mLogPath = Path.Combine(logDir, "nat.log");
        }

        /// <summary>The devices found by the last discovery.</summary>
        public ICollection Devices { get { return ArrayList.ReadOnly(mDevices); } }

        /// <summary>
        /// Searches for the given device types: "NAS" (network storage devices) and "RootDevice" (every UPnP
        /// root device); any other word is sent as the search target itself. With wait the call returns when
        /// the answers are in, else discovery runs in the background.
        /// </summary>
        public void StartDiscovery(bool wait, string[] deviceTypes)
        {
            mDevices.Clear();
            if (wait)
                Discover(deviceTypes);
            else
                ThreadPool.QueueUserWorkItem(delegate { Discover(deviceTypes); });
        }

        private void Discover(string[] deviceTypes)
        {
            Hashtable seen = new Hashtable();
            try
            {
                string ssdp = ConfigurationManager.AppSettings["SsdpEndPoint"];
                if (String.IsNullOrEmpty(ssdp))
                    ssdp = "239.255.255.250:1900";
                int colon = ssdp.LastIndexOf(':');
                IPEndPoint to = new IPEndPoint(IPAddress.Parse(ssdp.Substring(0, colon)), int.Parse(ssdp.Substring(colon + 1)));
                using (UdpClient udp = new UdpClient(0))
                {
                    foreach (string type in deviceTypes)
                    {
                        string target = type == "NAS" ? "urn:schemas-upnp-org:device:networkstoragedevice:1"
                                      : type == "RootDevice" ? "upnp:rootdevice" : type;
                        byte[] search = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: " + ssdp + "\r\n" +
                            "MAN: \"ssdp:discover\"\r\nMX: 2\r\nST: " + target + "\r\n\r\n");
                        udp.Send(search, search.Length, to);
                    }
                    DateTime end = DateTime.Now.AddSeconds(WaitSeconds);
                    while (DateTime.Now < end)
                    {
                        // Poll keeps the time left when a signal interrupts the wait (Mono restarts a
                        // blocking receive with its whole timeout).
                        if (!udp.Client.Poll(Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds) * 1000, SelectMode.SelectRead))
                            break;
                        IPEndPoint from = null;
                        byte[] answer;
                        try
                        {
                            answer = udp.Receive(ref from);
                        }
                        catch (SocketException)
                        {
                            break;
                        }
                        string location = Header(Encoding.ASCII.GetString(answer), "LOCATION");
                        if (location != null && !seen.Contains(location))
                        {
                            seen[location] = true;
                            Device device = Describe(location, from.Address.ToString());
                            if (device != null)
                                mDevices.Add(device);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log("discovery failed: " + e.Message);
            }
            Log(String.Format("discovery of {0} found {1} device(s)", String.Join(",", deviceTypes), mDevices.Count));
        }

        private static string Header(string response, string name)
        {
            foreach (string line in response.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && String.Compare(line.Substring(0, colon).Trim(), name, true) == 0)
                    return line.Substring(colon + 1).Trim();
            }
            return null;
        }

        private Device Describe(string location, string address)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(location);
                request.Timeout = 3000;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                using (WebResponse response = request.GetResponse())
                using (Stream body = response.GetResponseStream())
                    doc.Load(body);
                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("u", "urn:schemas-upnp-org:device-1-0");
                Device device = new Device();
                device.IP = new Uri(location).Host;
                if (Uri.CheckHostName(device.IP) != UriHostNameType.IPv4 && Uri.CheckHostName(device.IP) != UriHostNameType.IPv6)
                    device.IP = address;
                device.Type = Text(doc, ns, "deviceType").ToLowerInvariant();
                device.Manufacturer = Text(doc, ns, "manufacturer");
                device.Model = Text(doc, ns, "modelName");
                Log(String.Format("{0} at {1}: {2} {3}", device.Type, device.IP, device.Manufacturer, device.Model));
                return device;
            }
            catch (Exception e)
            {
                Log("no description at " + location + ": " + e.Message);
                return null;
            }
        }

        private static string Text(XmlDocument doc, XmlNamespaceManager ns, string name)
        {
            XmlNode node = doc.SelectSingleNode("/u:root/u:device/u:" + name, ns);
            return node == null ? String.Empty : node.InnerText.Trim();
        }

        private void Log(string line)
        {
            if (mLogPath == null)
                return;
            try
            {
                File.AppendAllText(mLogPath, DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }

        private class Device : INetworkDevice
        {
            public string IP, Type, Manufacturer, Model;
            public string GetDeviceIP() { return IP; }
            public string GetDeviceType() { return Type; }
            public string GetManufacturer() { return Manufacturer; }
            public string GetModelName() { return Model; }
        }
    }
}
