/*
 * Queued task that switches a slide show window's pointer to penType, writing only when it
 * differs; COM errors are swallowed so base.PerformTask still raises Finished.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using pptHelperPlugin;
using System;
using TaskQueueDemo;

namespace PowerPointAddIn1
{
    public class setupViewPenTypeTask : TaskExtention
    {
        public SlideShowWindow slide { get; set; }
        /// <summary>
        /// Also the value setupViewPenTypeTaskEx applies after clearing ink.
        /// </summary>
        public PpSlideShowPointerType penType { get; set; }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void PerformTask(object param)
        {
            try
            {
                if (slide.View.PointerType != penType)
                {
                    slide.View.PointerType = penType;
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
