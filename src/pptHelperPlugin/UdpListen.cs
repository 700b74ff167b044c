/*
 * Listens for UDP datagrams and sends replies, both as text in Encoding.Default. The constructor
 * binds the socket and starts an asynchronous receive. Each datagram is logged, parsed as JSON for
 * onRecvedJsonCommand and passed as raw text to onRecvedStringCommand, with each handler's
 * exceptions logged separately, and then the receive is re-armed. Handlers run on the callback
 * thread, not the caller's.
 */
using LogUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace  pptHelperPlugin
{
    /// <summary>
    /// Receives on loopback port 23333 and sends replies to port 23333 of the ReplyAddress setting.
    /// </summary>
    public class UdpListen : IMessageSender
    {
        public delegate void recvdJsonCommand(JObject command);
        public event recvdJsonCommand onRecvedJsonCommand;

        public delegate void recvdStringCommand(string command);
        public event recvdStringCommand onRecvedStringCommand;

        /// <summary>
        /// Its socket is replaced in the constructor by one bound with ReuseAddress.
        /// </summary>
        private UdpClient client = new UdpClient();
        private readonly LogUtils.SampleLogger cur_logger = new LogUtils.SampleLogger(nameof(UdpListen));
        public UdpListen()
        {
            IPEndPoint recvPoint = new IPEndPoint(IPAddress.Loopback, 23333);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Set before Bind so another socket can share the same port.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(recvPoint);
            client.Client = socket;

            client.BeginReceive(new AsyncCallback(recvCommand), client);
            cur_logger.Info("UdpListen(). EndPoint: {}", recvPoint);
        }

        public void sendCommand(JObject command)
        {
            // A null command is ignored.
            if (command != null)
            {
                sendCommand(JsonConvert.SerializeObject(command));
            }
        }

        public void sendCommand(string command)
        {
            cur_logger.Info("sendCommand: " + command);
            try
            {
                // Tasks on several worker threads may send at once; the lock serialises use of
                // client.
                lock (client)
                {
                    byte[] buffer = Encoding.Default.GetBytes(command);
                    client.Send(buffer, buffer.Length, VELROBEX.Properties.Settings.Default.ReplyAddress, 23333);
                }
            }
            catch (Exception ex)
            {
                cur_logger.Error(ex.ToString());
            }
        }

        protected void recvCommand(IAsyncResult ar)
        {
            UdpClient udp = (UdpClient)ar.AsyncState;
            // EndReceive overwrites point with the sender's endpoint.
            IPEndPoint point = new IPEndPoint(IPAddress.Loopback, 2333);
            byte[] buffer;
            try
            {
                buffer = udp.EndReceive(ar, ref point);
            }
            catch (SocketException ex)
            {
                // E.g. a report that an earlier send was not delivered: logged, and the receive is
                // re-armed.
                cur_logger.Error(ex.ToString());
                udp.BeginReceive(new AsyncCallback(recvCommand), client);
                return;
            }
            string str = Encoding.Default.GetString(buffer);
            cur_logger.Info("recv command: " + str);
            try
            {
                // Text that is not JSON throws here; it is logged and the string event below still
                // fires.
                JObject command = JsonConvert.DeserializeObject<JObject>(str);
                onRecvedJsonCommand?.Invoke(command);
            }
            catch (Exception ex)
            {
                cur_logger.Error(ex.ToString());
            }

            try
            {
                // Receives every datagram, whether or not it parsed as JSON.
                onRecvedStringCommand?.Invoke(str);
            }
            catch (Exception ex)
            {
                cur_logger.Error(ex.ToString());
            }
            // Without this call no further datagrams would be read.
            udp.BeginReceive(new AsyncCallback(recvCommand), client);
        }
    }
}
