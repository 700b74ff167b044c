/*
 * Exports one slide as an image and reports the result. The reply is sent whether or not the
 * export succeeded, then base.PerformTask raises Finished.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using pptHelperPlugin;
using TaskQueueDemo;

namespace pptHelperPlugin.task
{
    public class ExportSlideThubnailTask: TaskExtention
    {
        public string path { get; set; } = string.Empty;
        public int hwnd { get; set; }
        public string ext { get; set; }
        public int width { get; set; }
        public int height { get; set; }

        public global::Microsoft.Office.Interop.PowerPoint.Slide slide { get; set; }
        public int index { get; set; }
        public string to { get; set; }

        private readonly LogUtils.SampleLogger cur_logger = new LogUtils.SampleLogger(nameof(ExportSlideThubnailTask));

        protected override void PerformTask(object param)
        {
            // With ext "png", width 320, height 180 and index 3, the file is "png_320_180_3.png"
            // inside path.
            string fullname = System.IO.Path.Combine(path, $"{ext}_{width}_{height}_{index}.{ext}");
            bool flag = true;
            try
            {
                slide.Export(fullname, ext, width, height);
            }
            catch (Exception)
            {
                // Any export failure, including one from a null slide, only changes status; the
                // message still names the intended file.
                flag = false;
            }

            JObject reply = new JObject();
            {
                // handle echoes hwnd, not a window read from the slide.
                reply["handle"] = hwnd;
                reply["scenario"] = "ID_SCENARIO_HITEBRIDG_PPT";
                reply["eventid"] = "IDR_HH_FILE_EXPORT";
                reply["from"] = "ID_APP_ASSISTANT_PLUGIN";
                reply["to"] = "ID_APP_DRAVINOR";
                reply["filepath"] = fullname;
                reply["index"] = index;
                reply["status"] = flag ? 1 : 0;

                sender.sendCommand(reply);
            }
            base.PerformTask(param);
        }
    }
}
