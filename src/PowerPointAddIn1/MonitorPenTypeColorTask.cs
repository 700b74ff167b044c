using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json.Linq;
using pptHelperPlugin;
using System;
using System.Collections.Generic;
using System.Linq;
using TaskQueueDemo;

namespace PowerPointAddIn1
{
    /// <summary>
    /// Reports a pen change only when the current pointer type or colour differs from last and rgb.
    /// The caller supplies both, and this task never updates them.
    /// </summary>
    public class MonitorPenTypeColorTask : TaskExtention
    {
        public SlideShowWindow msgSlide { get; set; }
        public PpSlideShowPointerType last { get; set; }
        public int rgb { get; set; }

        public delegate void OnSlidePenColorChanged(string fullname, PpSlideShowPointerType pen, int rgb);
        public event OnSlidePenColorChanged SlidePenColorChangedEvent;
        public List<int> penType = new List<int>() { 1, 2, 5 };

        protected override void PerformTask(object param)
        {
            try
            {
                if (msgSlide.View.PointerType != last || msgSlide.View.PointerColor.RGB != rgb)
                {
                    // Only pointer types whose numeric value is in penType are reported. Others
                    // are ignored silently.
                    if (penType.Contains((int)msgSlide.View.PointerType))
                    {
                        #region sent penType
                        JObject JjJ = new JObject();
                        {
                            JjJ["handle"] = msgSlide.HWND;
                            JjJ["scenario"] = "ID_SCENARIO_HITEBRIDG_PPT";
                            JjJ["eventid"] = "ID_INNER_PEN_CHANGED";
                            JjJ["from"] = "ID_APP_ASSISTANT_PLUGIN";
                            JjJ["to"] = "ID_APP_DRAVINOR";

                            JObject colorVal = new JObject();
                            {
                                colorVal["penType"] = (int)msgSlide.View.PointerType;
                                // Office packs RGB with red in the low byte, so r here holds blue
                                // and b holds red. The swap below sends each channel under its
                                // right name: 0x0000FF sends colorR 255.
                                int r = (msgSlide.View.PointerColor.RGB & 0xff0000) >> 16;
                                int g = (msgSlide.View.PointerColor.RGB & 0x00ff00) >> 8;
                                int b = (msgSlide.View.PointerColor.RGB & 0x0000ff);
                                colorVal["colorR"] = b;
                                colorVal["colorG"] = g;
                                colorVal["colorB"] = r;
                            }
                            JjJ["property"] = colorVal;
                            sender.sendCommand(JjJ);

                            // The event gets the packed value, not the split channels.
                            SlidePenColorChangedEvent?.Invoke(msgSlide.Presentation.FullName, msgSlide.View.PointerType, msgSlide.View.PointerColor.RGB);
                        }
                        #endregion
                    }
                }
            }
            catch (Exception)
            { }
            // Exceptions above are swallowed, so this always runs and the queue moves on.
            base.PerformTask(param);
        }

        protected override void OnFinished()
        {
            base.OnFinished();
        }
    }
}
