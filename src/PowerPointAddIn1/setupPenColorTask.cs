using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using pptHelperPlugin;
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
            // it differs from the current one.
            if (slide.View.PointerColor.RGB != rgb)
            {
                slide.View.PointerColor.RGB = rgb;
            }
            base.PerformTask(param);
        }

        protected override void OnFinished()
        {
            base.OnFinished();
        }
    }
}
