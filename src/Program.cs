/*
 * Pings a configured address on a timer, starting at once and repeating every PingFreq ms until
 * Enter is pressed; a first argument replaces the address and is saved first.
 */
using System;
using System.Threading;

namespace WCM
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                XPingMgr.Address.Url = args[0];
                // Writes the new address back to the config file before pinging starts.
                XPingMgr.SaveSettings();
            }

            Console.WriteLine("Pinging " + XPingMgr.Address.Url + " every " + XPingMgr.Address.PingFreq + " ms; press Enter to stop.");

            // A period of 0 fires once only.
            using (Timer timer = new Timer(state => XPingMgr.Ping(), null, 0, XPingMgr.Address.PingFreq))
            {
                Console.ReadLine();
            }
        }
    }
}
