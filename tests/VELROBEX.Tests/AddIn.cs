using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json.Linq;
using PowerPointAddIn1;
using VELROBEX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELROBEX.Tests
{
    /// <summary>
    /// The one add-in of this test process (Globals can be set only once), loaded by the stand-in
    /// host's own loader into a stand-in PowerPoint.
    /// </summary>
    public static class AddIn
    {
        public static readonly Application App = new Application();
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "velrobex-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly ThisAddIn Loaded;

        static AddIn()
        {
            // Mono reads application settings only from the entry assembly's config, which the
            // test domain lacks, so the test config's ReplyAddress is applied here.
            ClientSettingsSection section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/VELROBEX.Properties.Settings");
            ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(ThisAddIn).Assembly.GetType("VELROBEX.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["ReplyAddress"] = section.Settings.Get("ReplyAddress").Value.ValueXml.InnerText;
            Directory.CreateDirectory(Folder);
            Loaded = (ThisAddIn)POWERPNT.Host.Load(typeof(ThisAddIn).Assembly.Location, App);
        }

        /// <summary>
        /// Writes a .pptx with that many slide entries and a slide size in EMU.
        /// </summary>
        public static string MakePptx(int slides, int cx = 12192000, int cy = 6858000)
        {
            string path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".pptx");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                Write(zip, "ppt/presentation.xml", $"<p:presentation xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"><p:sldSz cx=\"{cx}\" cy=\"{cy}\"/></p:presentation>");
                for (int i = 1; i <= slides; i++)
                {
                    Write(zip, $"ppt/slides/slide{i}.xml", "<p:sld xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"/>");
                }
            }
            return path;
        }

        public static string Open(int slides)
        {
            string path = MakePptx(slides);
            POWERPNT.Host.Do(App, "open " + path);
            return path;
        }

        private static void Write(ZipArchive zip, string name, string text)
        {
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                writer.Write(text);
            }
        }
    }

    /// <summary>
    /// The companion application: bound to 127.0.0.2:23333, sending to the add-in on 127.0.0.1.
    /// </summary>
    public sealed class Companion : IDisposable
    {
        private readonly UdpClient udp = new UdpClient();

        public Companion()
        {
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 23333));
            GC.KeepAlive(AddIn.App); // loads the add-in before the first command
        }

        public void Send(string eventId, int handle = 0, object property = null, string from = "ID_APP_DRAVINOR", string guid = "ANY")
        {
            JObject command = new JObject { ["eventid"] = eventId, ["from"] = from, ["to"] = "ID_APP_ASSISTANT_PLUGIN", ["guid"] = guid, ["handle"] = handle };
            if (property != null)
            {
                command["property"] = JObject.FromObject(property);
            }
            byte[] data = Encoding.UTF8.GetBytes(command.ToString());
            udp.Send(data, data.Length, "127.0.0.1", 23333);
        }

        /// <summary>
        /// The first reply with that eventid (and match) within the time, or null.
        /// </summary>
        public JObject Next(string eventId, Func<JObject, bool> match = null, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                IPEndPoint from = null;
                try
                {
                    JObject reply = JObject.Parse(Encoding.UTF8.GetString(udp.Receive(ref from)));
                    if ((string)reply["eventid"] == eventId && (match == null || match(reply)))
                    {
                        return reply;
                    }
                }
                catch (SocketException)
                {
                }
            }
            return null;
        }

        public JObject Expect(string eventId, Func<JObject, bool> match = null)
        {
            JObject reply = Next(eventId, match);
            Assert.True(reply != null, "no " + eventId + " reply");
            return reply;
        }

        /// <summary>
        /// Starts the show of an open file by command and learns its handle, as a companion does.
        /// </summary>
        public int Play(string path)
        {
            Send("ID_SLIDE_PLAY", property: new { file = path.GetBase64() });
            Assert.True((bool)Expect("ID_SLIDE_PLAY")["property"]["state"]);
            Send("ID_FILE_INFO", property: new { file = path.GetBase64() });
            return (int)Expect("ID_FILE_INFO")["property"]["handle"];
        }

        public void Dispose()
        {
            udp.Close();
        }
    }
}
