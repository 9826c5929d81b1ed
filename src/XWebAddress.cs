/*
 * Holds the address to ping and the interval between pings in milliseconds.
 */
namespace WCM
{
    public class XWebAddress
    {
        public string Url { get; set; }
        public int PingFreq { get; set; }
    }
}
