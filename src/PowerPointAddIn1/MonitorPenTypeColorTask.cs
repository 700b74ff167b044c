/*
 * Reports pen changes in a running slide show to another application. Each run reads the window's
 * pointer type and colour. It acts when either differs from last or rgb and the type is arrow, pen
 * or eraser. It then builds a JSON message with the window handle, routing fields and the colour
 * split into components, sends it through sender, and raises SlidePenColorChangedEvent. Exceptions
 * are swallowed, so base.PerformTask still runs and the queue gets its Finished event.
 */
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
    public class MonitorPenTypeColorTask : TaskExtention
    {
        public SlideShowWindow msgSlide { get; set; }
        public PpSlideShowPointerType last { get; set; }
        /// <summary>
        /// Colour to compare against, in Office packing with red in the low byte.
        /// </summary>
        public int rgb { get; set; }

        public delegate void OnSlidePenColorChanged(string fullname, PpSlideShowPointerType pen, int rgb);
        public event OnSlidePenColorChanged SlidePenColorChangedEvent;
        /// <summary>
        /// Pointer types worth reporting, held as ints; any other type is ignored even when it
        /// changed.
        /// </summary>
        public List<int> penType = new List<int>()
        {
            (int)PpSlideShowPointerType.ppSlideShowPointerArrow,
            (int)PpSlideShowPointerType.ppSlideShowPointerPen,
            (int)PpSlideShowPointerType.ppSlideShowPointerEraser
        };

        protected override void PerformTask(object param)
        {
            try
            {
                // A change in either the pointer type or the colour is enough to send.
                if (msgSlide.View.PointerType != last || msgSlide.View.PointerColor.RGB != rgb)
                {
                    if (penType.Contains((int)msgSlide.View.PointerType))
                    {
                        #region sent penType
                        JObject reply = new JObject();
                        {
                            reply["handle"] = msgSlide.HWND;
                            reply["scenario"] = "ID_SCENARIO_HITEBRIDG_PPT";
                            reply["eventid"] = "ID_INNER_PEN_CHANGED";
                            reply["from"] = "ID_APP_ASSISTANT_PLUGIN";
                            reply["to"] = "ID_APP_DRAVINOR";

                            JObject colorVal = new JObject();
                            {
                                colorVal["penType"] = (int)msgSlide.View.PointerType;
                                // Office packs RGB with red in the low byte: 0x0000FF sends
                                // colorR 255.
                                int b = (msgSlide.View.PointerColor.RGB & 0xff0000) >> 16;
                                // For RGB 0x336699 the masks give b 51, g 102 and r 153.
                                int g = (msgSlide.View.PointerColor.RGB & 0x00ff00) >> 8;
                                int r = (msgSlide.View.PointerColor.RGB & 0x0000ff);
                                colorVal["colorR"] = r;
                                colorVal["colorG"] = g;
                                colorVal["colorB"] = b;
                            }
                            reply["property"] = colorVal;
                            // If sender is null the exception is caught and the event below is not
                            // raised.
                            sender.sendCommand(reply);

                            // Raised on the task's worker thread, with the raw packed RGB rather
                            // than the split components.
                            SlidePenColorChangedEvent?.Invoke(msgSlide.Presentation.FullName, msgSlide.View.PointerType, msgSlide.View.PointerColor.RGB);
                        }
                        #endregion
                    }
                }
            }
            catch (Exception)
            { }
            base.PerformTask(param);
        }

        protected override void OnFinished()
        {
            base.OnFinished();
        }
    }
}
