/*
 * Tests the static XPingMgr against the test host's config file: loading, an ICMP echo captured on
 * a raw loopback socket, a failing ping, and saving. Tests that change the shared address or the
 * file restore them in finally blocks, so later tests still see the config's values.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Xunit;

namespace WCM.Tests
{
    // One class, so the tests of the static XPingMgr never run in parallel.
    public class XPingMgrTests
    {
        [Fact]
        public void LoadsAddressAndFrequencyFromConfig()
        {
            Assert.Equal("127.0.0.1", XPingMgr.Address.Url);
            // The config gives the interval in minutes, so 2 becomes 120000 ms.
            Assert.Equal(2 * 60 * 1000, XPingMgr.Address.PingFreq);
        }

        [Fact]
        public void PingSendsEchoRequestWithPayload()
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp))
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                // Without this timeout, Receive could block forever if no request arrives; with
                // it, Receive throws after two seconds and the test fails.
                socket.ReceiveTimeout = 2000;
                // Pings the config's address, 127.0.0.1.
                XPingMgr.Ping();

                // The raw socket sees the IP header, and the echo reply as well as the request.
                byte[] packet = new byte[1500];
                while (true)
                {
                    int length = socket.Receive(packet);
                    // The low nibble of the first byte counts 4-byte words, so 0x45 gives a
                    // 20-byte header.
                    int header = (packet[0] & 0x0F) * 4;
                    // ICMP type 8 is an echo request; replies (type 0) are skipped.
                    if (packet[header] == 8)
                    {
                        // Bit 0x40 of byte 6 is the IPv4 Don't Fragment flag.
                        Assert.Equal(0x40, packet[6] & 0x40);
                        // For example, 20 header bytes, plus 8 ICMP bytes, plus 32 payload bytes
                        // gives 60.
                        Assert.Equal(header + 8 + 32, length);
                        Assert.Equal((byte)'a', packet[length - 1]);
                        return;
                    }
                }
            }
        }

        [Fact]
        public void FailedPingDoesNotThrow()
        {
            string old = XPingMgr.Address.Url;
            // The reserved .invalid domain never resolves, so this passes only if Ping absorbs the
            // failure.
            XPingMgr.Address.Url = "no-such-host.invalid";
            try
            {
                XPingMgr.Ping();
            }
            finally
            {
                XPingMgr.Address.Url = old;
            }
        }

        [Fact]
        public void SaveWritesAddressIntoConfigFile()
        {
            string old = XPingMgr.Address.Url;
            XPingMgr.Address.Url = "localhost";
            try
            {
                XPingMgr.SaveSettings();
                Assert.Equal("localhost", savedValue("address"));
                Assert.Equal("2", savedValue("pingFreqMinutes"));
            }
            finally
            {
                XPingMgr.Address.Url = old;
                // Saves again so the file holds the original address for other tests.
                XPingMgr.SaveSettings();
            }
        }

        [Fact]
        public void SaveMatchesCapitalisedKeyPastCommentAndClear()
        {
            // Read first, so the settings load from the real file.
            string old = XPingMgr.Address.Url;
            string path = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            string original = File.ReadAllText(path);
            // The comment and clear nodes precede the add element, and its key is capitalised.
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><appSettings><!-- host --><clear />"
                + "<add key=\"Address\" value=\"127.0.0.1\" /></appSettings></configuration>");
            XPingMgr.Address.Url = "localhost";
            try
            {
                XPingMgr.SaveSettings();
                Assert.Equal("localhost", savedValue("Address"));
            }
            finally
            {
                XPingMgr.Address.Url = old;
                File.WriteAllText(path, original);
            }
        }

        private static string savedValue(string key)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // A missing key makes SelectSingleNode return null, so reading Value fails the test.
            return xmlDoc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']/@value").Value;
        }
    }
}
