using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using pptHelperPlugin;
using System;
using TaskQueueDemo;

namespace PowerPointAddIn1
{
    public class setupPenColorTask : TaskExtention
    {
        public SlideShowWindow slide { get; set; }
        public int rgb { get; set; }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void PerformTask(object param)
        {
            // rgb uses Office packing, with red in the low byte. The colour is written only when
            // it differs from the current one. Any COM error is swallowed, so base.PerformTask
            // still raises Finished.
            try
            {
                if (slide.View.PointerColor.RGB != rgb)
                {
                    slide.View.PointerColor.RGB = rgb;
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
