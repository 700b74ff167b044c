/*
 * Drives the loaded add-in through UDP commands from a fresh Companion and checks each result,
 * both in the replies and in the PowerPoint objects of the host. Each test opens its own generated
 * .pptx. Most tests then start a show with Play to learn its window handle, and they end shows
 * with ID_EXIT_PPTPLAY or View.Exit. Replies are matched only by eventid and an optional filter,
 * so a test that expects silence waits a second on Next and asserts null. Some checks read state
 * that no reply carries: pointer, colour and slide position through View(handle), and the add-in's
 * private image_dirs field.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json.Linq;
using PowerPointAddIn1;
using TaskQueueDemo;
using Xunit;

namespace VELROBEX.Tests
{
    /// <summary>
    /// Commands from the companion and what they do in the stand-in PowerPoint.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Single throws unless exactly one open show window has that handle, and the View getter
        /// throws COMException once that show has ended, so this helper works only while the show
        /// runs.
        /// </summary>
        private static SlideShowView View(int handle)
        {
            return AddIn.App.SlideShowWindows.Cast<SlideShowWindow>().Single(w => w.HWND == handle).View;
        }

        [Fact]
        public void GetAllDocumentAnswersOnlyTheCompanionWithThisInstance()
        {
            string path = AddIn.Open(1);
            using (Companion companion = new Companion())
            {
                // Sent with the default sender and guid "ANY"; the reply carries the instance's
                // own guid, which is used further down.
                companion.Send("ID_GET_ALL_DOCUMENT");
                JObject reply = companion.Expect("ID_GET_ALL_DOCUMENT");
                Assert.Contains(path.GetBase64(), reply["property"]["files"].Values<string>());

                companion.Send("ID_GET_ALL_DOCUMENT", from: "ID_APP_OTHER");
                companion.Send("ID_GET_ALL_DOCUMENT", guid: "not-this-instance");
                // One wait covers both sends above, because a reply to either would end it; null
                // therefore means neither the other sender nor the wrong guid got an answer.
                Assert.Null(companion.Next("ID_GET_ALL_DOCUMENT", milliseconds: 1000));
                companion.Send("ID_GET_ALL_DOCUMENT", guid: (string)reply["property"]["guid"]);
                companion.Expect("ID_GET_ALL_DOCUMENT");
            }
        }

        [Fact]
        public void SlidePlayRunsAnOpenFileOnly()
        {
            string path = AddIn.Open(2);
            using (Companion companion = new Companion())
            {
                int handle = companion.Play(path);
                Assert.Equal(path, AddIn.App.SlideShowWindows.Cast<SlideShowWindow>().Single(w => w.HWND == handle).Presentation.FullName);

                // A path that was never opened still gets a reply, with state false.
                companion.Send("ID_SLIDE_PLAY", property: new { file = (path + ".missing").GetBase64() });
                Assert.False((bool)companion.Expect("ID_SLIDE_PLAY")["property"]["state"]);
                companion.Send("ID_EXIT_PPTPLAY", handle);
            }
        }

        [Fact]
        public void FileInfoOfAFileNotStartedByCommand()
        {
            string path = AddIn.Open(4);
            using (Companion companion = new Companion())
            {
                // Asked by file before any show exists, so the handle in the reply is 0.
                companion.Send("ID_FILE_INFO", property: new { file = path.GetBase64() });
                JObject property = (JObject)companion.Expect("ID_FILE_INFO")["property"];
                Assert.Equal(path, ((string)property["file"]).fromBase64());
                Assert.Equal(path.GetMd5().toHex(), (string)property["md5"]);
                Assert.Equal(0, (int)property["handle"]);

                // Started through the object model rather than by command; the add-in still
                // reports the new window's HWND and the slide count of 4.
                SlideShowWindow window = AddIn.App.Presentations.Cast<Presentation>().Single(p => p.FullName == path).SlideShowSettings.Run();
                companion.Send("ID_FILE_INFO", property: new { file = path.GetBase64() });
                property = (JObject)companion.Expect("ID_FILE_INFO")["property"];
                Assert.Equal(window.HWND, (int)property["handle"]);
                Assert.Equal(4, (int)property["total"]);
                window.View.Exit();
            }
        }

        [Fact]
        public void FileInfoAndSlideSizeOfAShow()
        {
            // At 12700 EMU per point, 9144000 × 6858000 EMU is 720 × 540 points, the size checked
            // below.
            string path = AddIn.MakePptx(3, 9144000, 6858000);
            POWERPNT.Host.Do(AddIn.App, "open " + path);
            using (Companion companion = new Companion())
            {
                int handle = companion.Play(path);
                companion.Send("ID_FILE_INFO", handle);
                // Asked by handle this time; only a reply with a top-level handle field is taken.
                JObject reply = companion.Expect("ID_FILE_INFO", r => r["handle"] != null);
                Assert.Equal(path, ((string)reply["property"]["file"]).fromBase64());
                Assert.Equal(path.GetMd5().toHex(), (string)reply["property"]["md5"]);
                Assert.Equal(3, (int)reply["property"]["total"]);

                companion.Send("ID_GET_SLIDE_SIZE", handle);
                reply = companion.Expect("ID_GET_SLIDE_SIZE");
                Assert.Equal(720, (int)reply["property"]["width"]);
                Assert.Equal(540, (int)reply["property"]["height"]);
                companion.Send("ID_EXIT_PPTPLAY", handle);
            }
        }

        [Fact]
        public void NavigationAndScreenCommandsDriveTheShow()
        {
            string path = AddIn.Open(5);
            using (Companion companion = new Companion())
            {
                int handle = companion.Play(path);
                companion.Send("ID_SLIDE_GOTO", handle, new { @goto = 4 });
                Assert.Equal(4, (int)companion.Expect("ID_PAGE_INFO")["property"]["currentindex"]);
                companion.Send("ID_SLIDE_PRE", handle);
                Assert.Equal(3, (int)companion.Expect("ID_PAGE_INFO")["property"]["currentindex"]);

                // Taken before the exit, because afterwards the window leaves SlideShowWindows and
                // View(handle) would throw; the reference kept here can still read State.
                SlideShowView view = View(handle);
                companion.Send("ID_SLIDE_ACTIVE", handle);
                companion.Send("ID_PPT_SCREEN_BLACK", handle);
                companion.Send("ID_EXIT_PPTPLAY", handle);
                // The three commands go out without waiting, so reading State only after the exit
                // reply assumes they are handled in the order sent.
                companion.Expect("ID_EXIT_PPTPLAY");
                Assert.Equal(PpSlideShowState.ppSlideShowBlackScreen, view.State);
            }
        }

        [Fact]
        public void PenCommandsSetThePointer()
        {
            string path = AddIn.Open(3);
            using (Companion companion = new Companion())
            {
                int handle = companion.Play(path);
                // The colour bytes become RGB as R + G×256 + B×65536: 10 + 5120 + 1966080 =
                // 1971210.
                companion.Send("ID_ITEM_STROKE_SMOOTH", handle, new { colorR = 10, colorG = 20, colorB = 30 });
                companion.Expect("ID_INNER_PEN_CHANGED", r => (int)r["handle"] == handle && (int)r["property"]["colorB"] == 30);
                Assert.Equal(PpSlideShowPointerType.ppSlideShowPointerPen, View(handle).PointerType);
                Assert.Equal(10 + 20 * 256 + 30 * 65536, View(handle).PointerColor.RGB);

                companion.Send("ID_ITEM_DELETE_PIXEL", handle);
                // penType values are the PpSlideShowPointerType numbers: 5 (eraser) after
                // DELETE_PIXEL, 1 (arrow) after STROKE_SELECT, and 2 (pen) further down.
                companion.Expect("ID_INNER_PEN_CHANGED", r => (int)r["handle"] == handle && (int)r["property"]["penType"] == 5);
                companion.Send("ID_ITEM_STROKE_SELECT", handle);
                companion.Expect("ID_INNER_PEN_CHANGED", r => (int)r["handle"] == handle && (int)r["property"]["penType"] == 1);

                // GOTO runs on the task queue, after the pen monitor has recorded its last report.
                companion.Send("ID_SLIDE_GOTO", handle, new { @goto = 2 });
                companion.Expect("ID_PAGE_INFO");
                // Set on the view as a user would, not by command; the add-in still reports
                // penType 2.
                View(handle).PointerType = PpSlideShowPointerType.ppSlideShowPointerPen;
                companion.Expect("ID_INNER_PEN_CHANGED", r => (int)r["handle"] == handle && (int)r["property"]["penType"] == 2);
                companion.Send("ID_ITEM_DELETE_STROKES", handle);
                companion.Expect("ID_INNER_PEN_CHANGED", r => (int)r["handle"] == handle && (int)r["property"]["penType"] == 1);
                // DELETE_STROKES left the show on slide 2, where GOTO put it.
                Assert.Equal(2, View(handle).CurrentShowPosition);

                // The show ends before its queued colour task runs: the task fails quietly, and the queue goes on.
                TaskQueue queue = TaskQueueTable.Instance.GetTaskQueue("pptPlugin");
                ManualResetEvent release = new ManualResetEvent(false), after = new ManualResetEvent(false);
                // This step holds every task queued behind it, including the colour task, until
                // release is set, for at most 5 s.
                queue.AddTask(new TaskQueueTests.Step(p => release.WaitOne(5000)));
                companion.Send("ID_ITEM_STROKE_SMOOTH", handle, new { colorR = 1, colorG = 2, colorB = 3 });
                companion.Send("ID_EXIT_PPTPLAY", handle);
                companion.Expect("ID_EXIT_PPTPLAY");
                // Queued after the colour task, so it can set after only if the queue went on past
                // that task's failure.
                queue.AddTask(new TaskQueueTests.Step(p => after.Set()));
                release.Set();
                Assert.True(after.WaitOne(5000));
            }
        }

        [Fact]
        public void ExportWritesOneImagePerSlideInsideExportPathOnly()
        {
            string path = AddIn.Open(3);
            string exportPath = Path.Combine(AddIn.Folder, "export");
            using (Companion companion = new Companion())
            {
                int handle = companion.Play(path);
                // Slides 2 to 3 are written to exportpath/md5/type_width_height_index.type, with
                // one reply of status 1 for each index.
                companion.Send("IDR_HH_FILE_EXPORT", handle, new { exportpath = exportPath, md5 = "m5", type = "png", width = 32, height = 24, @from = 2, to = 3 });
                for (int index = 2; index <= 3; index++)
                {
                    JObject reply = companion.Expect("IDR_HH_FILE_EXPORT", r => (int)r["index"] == index);
                    Assert.Equal(1, (int)reply["status"]);
                    Assert.True(File.Exists(Path.Combine(exportPath, "m5", $"png_32_24_{index}.png")));
                }

                // An md5 of ".." would leave exportPath: no reply comes within a second, and no
                // image appears in the folder that path would lead to.
                companion.Send("IDR_HH_FILE_EXPORT", handle, new { exportpath = exportPath, md5 = "..", type = "png", width = 32, height = 24, @from = 1, to = 1 });
                Assert.Null(companion.Next("IDR_HH_FILE_EXPORT", milliseconds: 1000));
                Assert.False(File.Exists(Path.Combine(AddIn.Folder, "png_32_24_1.png")));

                // A type with no matching image format gives status 0.
                companion.Send("IDR_HH_FILE_EXPORT", handle, new { exportpath = exportPath, md5 = "m5", type = "nosuchformat", width = 32, height = 24, @from = 1, to = 1 });
                Assert.Equal(0, (int)companion.Expect("IDR_HH_FILE_EXPORT")["status"]);

                // A folder that was there before is used, but only the one made here goes with the add-in.
                Directory.CreateDirectory(Path.Combine(exportPath, "kept"));
                companion.Send("IDR_HH_FILE_EXPORT", handle, new { exportpath = exportPath, md5 = "kept", type = "png", width = 32, height = 24, @from = 1, to = 1 });
                Assert.Equal(1, (int)companion.Expect("IDR_HH_FILE_EXPORT")["status"]);
                // The add-in's private image_dirs list, read by reflection, must hold the m5
                // folder this test made and not the kept one.
                List<string> deleted = (List<string>)typeof(ThisAddIn).GetField("image_dirs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AddIn.Loaded);
                Assert.Contains(deleted, d => d.EndsWith("m5"));
                Assert.DoesNotContain(deleted, d => d.EndsWith("kept"));
                companion.Send("ID_EXIT_PPTPLAY", handle);
            }
        }
    }
}
