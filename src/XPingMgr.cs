using System;
using System.Text;
using System.Net.NetworkInformation;
using System.Xml;

namespace WCM
{
    public static class XPingMgr
    {
        private static XWebAddress _address;
        public static XWebAddress Address { get { return _address; } set { _address = value; } }

        /// <summary>
        /// Runs once, before the first use of the class, so Address is always set before Ping or
        /// SaveSettings run.
        /// </summary>
        static XPingMgr()
        {
            loadConfigSettings();
        }

        private static void loadConfigSettings()
        {
            Address = new XWebAddress();

            Address.Url = System.Configuration.ConfigurationManager.AppSettings["Address"];
            // Minutes become milliseconds, so 5 gives 5 * 60 * 1000 = 300000. A missing key gives
            // Convert.ToInt32(null), which is 0.
            Address.PingFreq = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["pingFreqMinutes"]) * 60 * 1000;
        }

        public static void Ping()
        {
            // do nothing if no address
            if (string.IsNullOrEmpty(Address.Url)) 
                return;

            Ping pingSender = new Ping();
       
            // Create a buffer of 32 bytes of data to be transmitted.
            PingOptions options = new PingOptions();
            options.DontFragment = true;
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            int timeout = 120;
            try
            {
                // The timeout is in milliseconds, so a reply slower than 120 ms counts as a
                // failure.
                PingReply reply = pingSender.Send(Address.Url, timeout, buffer, options);
                 
                String strStatus = reply.Status.ToString();

                // purposefully swallow exception... don't want crash if we can't ping

            }
            catch (Exception e)
            {
            }
            finally
            {
                pingSender.Dispose();
            }
           
            
        }

        // work around hack to save the setting since App doesn't expose a way to do it currently
        public static void SaveSettings()
        {

            XmlDocument xmlDoc = new XmlDocument();

            // Load doc using evaluated path
            xmlDoc.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile); //path to exe's config file
            foreach (XmlNode node in xmlDoc.DocumentElement)
            {
                if (node.LocalName == "appSettings")
                {
                    foreach (XmlNode childnode in node.ChildNodes)
                    {
                        // Attributes are matched by position: the first is taken as the key and
                        // the second as the value. The key is matched in any case, as
                        // ConfigurationManager reads it; a comment or <clear /> is skipped.
                        if (childnode.Attributes != null && childnode.Attributes.Count > 1
                            && string.Equals(childnode.Attributes[0].Value, "address", StringComparison.OrdinalIgnoreCase))
                        {
                            childnode.Attributes[1].Value =Address.Url;
                        } 
                    }
                }
            }
           // Writing the file does not refresh values that ConfigurationManager has already read
           // during this run.
           xmlDoc.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
        }
    }
}
