/*
 * Before setting the pointer type, erases the slide's ink and re-enters the current slide with
 * msoTrue, restarting its animations; failures there do not stop the type change.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using pptHelperPlugin;
using System;
using TaskQueueDemo;

namespace PowerPointAddIn1
{
    public class setupViewPenTypeTaskEx : setupViewPenTypeTask
    {
        protected override void PerformTask(object param)
        {
            try {
                slide.View.EraseDrawing();
                slide.View.GotoSlide(slide.View.CurrentShowPosition, MsoTriState.msoTrue);
            } catch(Exception) { } 
            base.PerformTask(param);
        }
    }
}
