/*
 * Moves a running slide show to slide number at, logs any error, then raises Finished through
 * base.PerformTask.
 */
using System;
using Newtonsoft.Json.Linq;
using pptHelperPlugin;
using TaskQueueDemo;

namespace pptHelperPlugin.task
{
    public class GotoPageTask : TaskExtention
    {
        public global::Microsoft.Office.Interop.PowerPoint.SlideShowWindow slide { get; set; }
        public int at { get; set; }

        private readonly LogUtils.SampleLogger cur_logger = new LogUtils.SampleLogger(nameof(GotoPageTask));
        protected override void PerformTask(object param)
        {
            cur_logger.Debug("in GotoPageTask begin");
            try
            {
                // msoFalse keeps the slide's animation state from when it was last shown, rather
                // than restarting it.
                slide.View.GotoSlide(at, global::Microsoft.Office.Core.MsoTriState.msoFalse);
            }
            catch (Exception ex)
            {
                cur_logger.Error(ex.ToString());
            }
            base.PerformTask(param);
            cur_logger.Debug("in GotoPageTask end");
        }

        protected override void OnFinished()
        {
            base.OnFinished();
        }
    }
}
