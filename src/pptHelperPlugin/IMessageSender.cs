using Newtonsoft.Json.Linq;

namespace pptHelperPlugin
{
    /// <summary>
    /// Sends a reply to the companion application; UdpListen is the one implementation.
    /// </summary>
    public interface IMessageSender
    {
        void sendCommand(JObject command);
    }
}
