// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint and
// Microsoft.Office.Core): only the types and members that the add-in calls. It reads a .pptx for
// its slide count and size, raises PowerPoint's events, and prints each change a user would see.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSlideShowPointerType
    {
        ppSlideShowPointerArrow = 1,
        ppSlideShowPointerPen = 2,
        ppSlideShowPointerEraser = 5
    }

    public enum PpSlideShowState
    {
        ppSlideShowBlackScreen = 3
    }

    public enum PpProtectedViewCloseReason
    {
    }

    public delegate void PresentationEventHandler(Presentation Pres);
    public delegate void PresentationCancelEventHandler(Presentation Pres, ref bool Cancel);
    public delegate void SlideShowWindowEventHandler(SlideShowWindow Wn);
    public delegate void ProtectedViewWindowEventHandler(ProtectedViewWindow ProtViewWindow);
    public delegate void ProtectedViewWindowCancelEventHandler(ProtectedViewWindow ProtViewWindow, PpProtectedViewCloseReason ProtectedViewCloseReason, ref bool Cancel);
    public delegate void WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);

    public class Application
    {
        /// <summary>
        /// HWND values here come from one counter shared by every Application, starting after
        /// 0x10000, and are not system window handles as in PowerPoint.
        /// </summary>
        private static int lastHwnd = 0x10000;
        private int newCount;

        public event PresentationEventHandler AfterPresentationOpen;
        public event PresentationEventHandler AfterNewPresentation;
        public event ProtectedViewWindowEventHandler ProtectedViewWindowOpen;
#pragma warning disable CS0067 // no action of this host raises these two
        public event ProtectedViewWindowCancelEventHandler ProtectedViewWindowBeforeClose;
        public event WindowActivateEventHandler WindowActivate;
#pragma warning restore CS0067
        public event PresentationCancelEventHandler PresentationBeforeSave;
        public event PresentationEventHandler PresentationSave;
        public event PresentationCancelEventHandler PresentationBeforeClose;
        public event PresentationEventHandler PresentationClose;
        public event PresentationEventHandler PresentationCloseFinal;
        public event SlideShowWindowEventHandler SlideShowBegin;
        public event SlideShowWindowEventHandler SlideShowNextBuild;
        public event PresentationEventHandler SlideShowEnd;

        public Application()
        {
            Presentations = new Presentations(this);
            SlideShowWindows = new SlideShowWindows();
        }

        public Presentations Presentations { get; private set; }

        public SlideShowWindows SlideShowWindows { get; private set; }

        /// <summary>
        /// What PowerPoint does when a user opens a file that it shows in protected view.
        /// </summary>
        internal ProtectedViewWindow OpenProtected(string FileName)
        {
            ProtectedViewWindow window = new ProtectedViewWindow(Path.GetFileName(FileName), new Presentation(this, FileName));
            ProtectedViewWindowOpen?.Invoke(window);
            return window;
        }

        internal Presentation Added(Presentation pres, bool opened)
        {
            Presentations.Add(pres);
            if (opened)
            {
                AfterPresentationOpen?.Invoke(pres);
            }
            else
            {
                AfterNewPresentation?.Invoke(pres);
            }
            return pres;
        }

        internal string NextNewName()
        {
            return "Presentation" + Interlocked.Increment(ref newCount);
        }

        /// <summary>
        /// PowerPoint stops the save when a handler sets Cancel; this stub ignores the flag and
        /// writes no file, only changing FullName and raising PresentationSave.
        /// </summary>
        internal void Save(Presentation pres, string fullName)
        {
            bool cancel = false;
            PresentationBeforeSave?.Invoke(pres, ref cancel);
            pres.FullName = fullName;
            PresentationSave?.Invoke(pres);
        }

        /// <summary>
        /// A handler that sets Cancel cannot stop the close here, unlike PowerPoint, where the
        /// presentation then stays open.
        /// </summary>
        internal void Close(Presentation pres)
        {
            bool cancel = false;
            PresentationBeforeClose?.Invoke(pres, ref cancel);
            PresentationClose?.Invoke(pres);
            Presentations.Remove(pres);
            PresentationCloseFinal?.Invoke(pres);
        }

        internal SlideShowWindow Begin(Presentation pres)
        {
            SlideShowWindow window = new SlideShowWindow(this, pres, Interlocked.Increment(ref lastHwnd));
            SlideShowWindows.Add(window);
            Console.WriteLine("Slide show of {0} started in window {1}", pres.FullName, window.HWND);
            SlideShowBegin?.Invoke(window);
            return window;
        }

        internal void NextBuild(SlideShowWindow window)
        {
            SlideShowNextBuild?.Invoke(window);
        }

        internal void End(SlideShowWindow window)
        {
            SlideShowWindows.Remove(window);
            window.closed = true;
            Console.WriteLine("Slide show of {0} ended", window.Presentation.FullName);
            SlideShowEnd?.Invoke(window.Presentation);
        }
    }

    /// <summary>
    /// Enumerated over a copy, since the timer, the UDP thread and the tasks all read it.
    /// </summary>
    public class Collection<T> : IEnumerable
    {
        private readonly List<T> items = new List<T>();

        public IEnumerator GetEnumerator()
        {
            lock (items)
            {
                return items.ToArray().GetEnumerator();
            }
        }

        internal void Add(T item)
        {
            lock (items)
            {
                items.Add(item);
            }
        }

        internal void Remove(T item)
        {
            lock (items)
            {
                items.Remove(item);
            }
        }
    }

    public class Presentations : Collection<Presentation>
    {
        private readonly Application app;

        internal Presentations(Application app)
        {
            this.app = app;
        }

        /// <summary>
        /// Throws, as PowerPoint does, when the file is not a .pptx.
        /// </summary>
        public Presentation Open(string FileName)
        {
            return app.Added(new Presentation(app, FileName), true);
        }

        public Presentation Add()
        {
            return app.Added(new Presentation(app, app.NextNewName(), 0, 720f, 540f), false);
        }
    }

    public class SlideShowWindows : Collection<SlideShowWindow>
    {
    }

    public class Presentation
    {
        private readonly Application app;

        internal Presentation(Application app, string FileName)
        {
            this.app = app;
            using (ZipArchive zip = new ZipArchive(new FileStream(FileName, FileMode.Open, FileAccess.Read)))
            {
                int count = zip.Entries.Count(e => Regex.IsMatch(e.FullName, @"^ppt/slides/slide\d+\.xml$"));
                XElement size = XDocument.Load(zip.GetEntry("ppt/presentation.xml").Open()).Descendants().First(e => e.Name.LocalName == "sldSz");
                Init(Path.GetFullPath(FileName), count, (float)size.Attribute("cx") / 12700f, (float)size.Attribute("cy") / 12700f);
            }
        }

        internal Presentation(Application app, string fullName, int count, float width, float height)
        {
            this.app = app;
            Init(fullName, count, width, height);
        }

        private void Init(string fullName, int count, float width, float height)
        {
            FullName = fullName;
            Master master = new Master { Width = width, Height = height };
            Slides = new Slides(Enumerable.Range(1, count).Select(i => new Slide(this, i, master)));
            SlideShowSettings = new SlideShowSettings(app, this);
        }

        public string FullName { get; internal set; }

        public Slides Slides { get; private set; }

        public SlideShowSettings SlideShowSettings { get; private set; }

        public void SaveAs(string FileName)
        {
            app.Save(this, Path.GetFullPath(FileName));
        }

        public void Close()
        {
            app.Close(this);
        }
    }

    public class Slides
    {
        private readonly List<Slide> items;

        internal Slides(IEnumerable<Slide> items)
        {
            this.items = items.ToList();
        }

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        public Slide this[int Index]
        {
            get
            {
                return items[Index - 1];
            }
        }
    }

    public class Master
    {
        public float Width { get; internal set; }

        public float Height { get; internal set; }
    }

    public class Slide
    {
        private static readonly Dictionary<string, ImageFormat> formats = new Dictionary<string, ImageFormat>(StringComparer.OrdinalIgnoreCase)
        {
            { "png", ImageFormat.Png }, { "jpg", ImageFormat.Jpeg }, { "gif", ImageFormat.Gif }, { "bmp", ImageFormat.Bmp }, { "tif", ImageFormat.Tiff }
        };
        private readonly Presentation pres;
        private readonly int index;

        internal Slide(Presentation pres, int index, Master master)
        {
            this.pres = pres;
            this.index = index;
            Master = master;
        }

        public Master Master { get; private set; }

        /// <summary>
        /// Writes a blank image of that size; an unknown filter throws, as PowerPoint does.
        /// </summary>
        public void Export(string FileName, string FilterName, int ScaleWidth, int ScaleHeight)
        {
            // Both scale arguments are required here, though optional in PowerPoint, and a zero
            // makes the Bitmap constructor throw.
            ImageFormat format = formats[FilterName];
            using (Bitmap image = new Bitmap(ScaleWidth, ScaleHeight))
            using (FileStream file = new FileStream(FileName, FileMode.Create))
            {
                image.Save(file, format);
            }
            Console.WriteLine("Slide {0} of {1} exported to {2}", index, pres.FullName, FileName);
        }
    }

    public class SlideShowSettings
    {
        private readonly Application app;
        private readonly Presentation pres;

        internal SlideShowSettings(Application app, Presentation pres)
        {
            this.app = app;
            this.pres = pres;
        }

        public SlideShowWindow Run()
        {
            return app.Begin(pres);
        }
    }

    public class SlideShowWindow
    {
        private readonly SlideShowView view;
        internal bool closed;

        internal SlideShowWindow(Application app, Presentation pres, int hwnd)
        {
            Presentation = pres;
            HWND = hwnd;
            view = new SlideShowView(app, this);
        }

        public int HWND { get; private set; }

        public Presentation Presentation { get; private set; }

        /// <summary>
        /// Fails once the show has ended, as a call on a closed PowerPoint window does.
        /// </summary>
        public SlideShowView View
        {
            get
            {
                if (closed)
                {
                    throw new System.Runtime.InteropServices.COMException("The slide show window has closed.");
                }
                return view;
            }
        }

        /// <summary>
        /// Only prints, where PowerPoint brings the show window to the front.
        /// </summary>
        public void Activate()
        {
            Console.WriteLine("Slide show window {0} activated", HWND);
        }
    }

    public class SlideShowView
    {
        private readonly Application app;
        private readonly SlideShowWindow window;
        private PpSlideShowPointerType pointerType = PpSlideShowPointerType.ppSlideShowPointerArrow;
        private PpSlideShowState state;

        internal SlideShowView(Application app, SlideShowWindow window)
        {
            this.app = app;
            this.window = window;
            CurrentShowPosition = 1;
            PointerColor = new ColorFormat(window.HWND);
        }

        public int CurrentShowPosition { get; private set; }

        public Slide Slide
        {
            get
            {
                return window.Presentation.Slides[CurrentShowPosition];
            }
        }

        public ColorFormat PointerColor { get; private set; }

        public PpSlideShowPointerType PointerType
        {
            get
            {
                return pointerType;
            }
            set
            {
                pointerType = value;
                Console.WriteLine("Slide show window {0}: pointer type {1}", window.HWND, value);
            }
        }

        public PpSlideShowState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                Console.WriteLine("Slide show window {0}: state {1}", window.HWND, value);
            }
        }

        public void Next()
        {
            GotoSlide(CurrentShowPosition + 1);
        }

        public void Previous()
        {
            GotoSlide(CurrentShowPosition - 1);
        }

        public void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoTrue)
        {
            // ResetSlide is ignored, and each move raises SlideShowNextBuild. The index is clamped
            // to 1..Count, so GotoSlide(7) on 5 slides shows slide 5, and Previous on slide 1
            // stays on 1.
            CurrentShowPosition = Math.Max(1, Math.Min(Index, window.Presentation.Slides.Count));
            Console.WriteLine("Slide show window {0}: slide {1} of {2} shown", window.HWND, CurrentShowPosition, window.Presentation.Slides.Count);
            app.NextBuild(window);
        }

        public void EraseDrawing()
        {
            // Only prints, where PowerPoint removes the pen strokes drawn during the show.
            Console.WriteLine("Slide show window {0}: ink erased", window.HWND);
        }

        public void Exit()
        {
            app.End(window);
        }
    }

    public class ColorFormat
    {
        private readonly int hwnd;
        private int rgb;

        internal ColorFormat(int hwnd)
        {
            this.hwnd = hwnd;
        }

        public int RGB
        {
            get
            {
                return rgb;
            }
            set
            {
                rgb = value;
                Console.WriteLine("Slide show window {0}: pointer colour {1:X6}", hwnd, value);
            }
        }
    }

    public class ProtectedViewWindow
    {
        internal ProtectedViewWindow(string sourceName, Presentation pres)
        {
            SourceName = sourceName;
            Presentation = pres;
        }

        public string SourceName { get; private set; }

        public Presentation Presentation { get; private set; }
    }

    public class DocumentWindow
    {
    }
}
