/*
 * Drives PowerPoint through AddIn and host text commands and checks the messages the add-in sends
 * to a Companion. Each test opens files, triggers an action, then waits with Expect for a message
 * by ID, or calls Next with a timeout and asserts null to show that nothing was sent. Shows are
 * started with Play and addressed by the handle it returns.
 */
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json.Linq;
using PowerPointAddIn1;
using Xunit;

namespace VELROBEX.Tests
{
    /// <summary>
    /// What PowerPoint does, as a user does it in the stand-in host, reported to the companion.
    /// </summary>
    public class EventTests
    {
        /// <summary>
        /// Each entry of property.files is base64 text, so it is decoded before being compared with
        /// the paths that AddIn returns.
        /// </summary>
        private static string[] Files(JObject reply)
        {
            return reply["property"]["files"].Select(f => ((string)f).fromBase64()).ToArray();
        }

        [Fact]
        public void OpenNewAndProtectedSendTheFileList()
        {
            using (Companion companion = new Companion())
            {
                // Opening inside the using block is what makes the add-in send the first file
                // list, and that list must carry a non-empty guid.
                string path = AddIn.Open(2);
                JObject reply = companion.Expect("ID_GET_ALL_DOCUMENT");
                Assert.Contains(path, Files(reply));
                Assert.False(string.IsNullOrEmpty((string)reply["property"]["guid"]));

                POWERPNT.Host.Do(AddIn.App, "new");
                // The new presentation is matched by its name prefix, since the test has no path
                // for it.
                Assert.Contains(Files(companion.Expect("ID_GET_ALL_DOCUMENT")), f => f.StartsWith("Presentation"));

                POWERPNT.Host.Do(AddIn.App, "protected " + AddIn.MakePptx(1));
                Assert.Contains(path, Files(companion.Expect("ID_GET_ALL_DOCUMENT")));
            }
        }

        [Fact]
        public void SaveAsRenamesTheFile()
        {
            string path = AddIn.Open(1);
            // Example: a.pptx becomes a-saved.pptx. The list sent after saveas must name the new
            // path and no longer the old one.
            string newPath = path.Replace(".pptx", "-saved.pptx");
            using (Companion companion = new Companion())
            {
                POWERPNT.Host.Do(AddIn.App, "saveas " + path + " " + newPath);
                string[] files = Files(companion.Expect("ID_GET_ALL_DOCUMENT"));
                Assert.Contains(newPath, files);
                Assert.DoesNotContain(path, files);
            }
        }

        [Fact]
        public void CloseDropsTheFile()
        {
            string path = AddIn.Open(1);
            string other = AddIn.Open(1);
            using (Companion companion = new Companion())
            {
                POWERPNT.Host.Do(AddIn.App, "close " + path);
                string[] files = Files(companion.Expect("ID_GET_ALL_DOCUMENT"));
                Assert.DoesNotContain(path, files);
                Assert.Contains(other, files);
            }
        }

        [Fact]
        public void ShowStartedByCommandIsRecordedAtItsStart()
        {
            string path = AddIn.Open(3);
            using (Companion companion = new Companion())
            {
                // Play starts a show by command and returns the handle that this show's messages
                // carry and that its commands are sent with.
                int handle = companion.Play(path);
                // Arrow, black and slide 1 are recorded: no pen change, and slide 1 again is no page change.
                Assert.Null(companion.Next("ID_INNER_PEN_CHANGED", r => (int)r["handle"] == handle, 2000));
                companion.Send("ID_SLIDE_GOTO", handle, new { @goto = 1 });
                Assert.Null(companion.Next("ID_PAGE_INFO", r => (int)r["handle"] == handle, 1000));
                companion.Send("ID_EXIT_PPTPLAY", handle);
            }
        }

        [Fact]
        public void SlideChangeSendsPageInfoOnlyWhenThePositionChanged()
        {
            string path = AddIn.Open(3);
            using (Companion companion = new Companion())
            {
                // Worked case: the show has three slides and starts on the first. ID_SLIDE_NEXT
                // moves it to slide 2, so the reply reads currentindex 2 of total 3.
                int handle = companion.Play(path);
                companion.Send("ID_SLIDE_NEXT", handle);
                JObject reply = companion.Expect("ID_PAGE_INFO");
                Assert.Equal(handle, (int)reply["handle"]);
                Assert.Equal(3, (int)reply["property"]["total"]);
                Assert.Equal(2, (int)reply["property"]["currentindex"]);

                // Going to slide 2 while already on it is no move, so no ID_PAGE_INFO may arrive
                // within a second.
                companion.Send("ID_SLIDE_GOTO", handle, new { @goto = 2 });
                Assert.Null(companion.Next("ID_PAGE_INFO", milliseconds: 1000));
                companion.Send("ID_EXIT_PPTPLAY", handle);
            }
        }

        [Fact]
        public void ShowEndReportsTheFileAndStopsCountingItAsStartedByCommand()
        {
            string path = AddIn.Open(3);
            using (Companion companion = new Companion())
            {
                int handle = companion.Play(path);
                companion.Send("ID_EXIT_PPTPLAY", handle);
                // The exit reply holds the path base64-encoded in a top-level filepath, not under
                // property.
                Assert.Equal(path, ((string)companion.Expect("ID_EXIT_PPTPLAY")["filepath"]).fromBase64());

                // A show the user starts afterwards is not reported.
                SlideShowWindow window = AddIn.App.Presentations.Cast<Presentation>().Single(p => p.FullName == path).SlideShowSettings.Run();
                // This show is run straight through the interop object model and not by command,
                // so this slide change must stay silent.
                window.View.Next();
                Assert.Null(companion.Next("ID_PAGE_INFO", milliseconds: 1000));
                window.View.Exit();
            }
        }

        [Fact]
        public void PenMonitorReportsChangesOfEveryShowStartedByCommand()
        {
            string first = AddIn.Open(2);
            string second = AddIn.Open(2);
            using (Companion companion = new Companion())
            {
                // Both shows run at once, so the commands and replies below are told apart by
                // handle.
                int[] handles = { companion.Play(first), companion.Play(second) };
                companion.Send("ID_ITEM_STROKE_SMOOTH", handles[0], new { colorR = 255, colorG = 16, colorB = 1 });
                companion.Send("ID_ITEM_STROKE_SMOOTH", handles[1], new { colorR = 1, colorG = 2, colorB = 3 });
                JObject firstReply = null, secondReply = null;
                // Replies may arrive in any order. Each one is kept only if it matches a show's
                // handle and the colour sent to that show, and waiting ends once both have been
                // found.
                companion.Expect("ID_INNER_PEN_CHANGED", r =>
                {
                    firstReply = (int)r["handle"] == handles[0] && (int)r["property"]["colorR"] == 255 ? r : firstReply;
                    secondReply = (int)r["handle"] == handles[1] && (int)r["property"]["colorB"] == 3 ? r : secondReply;
                    return firstReply != null && secondReply != null;
                });
                // Besides the red used to pick it, the reply must echo green 16 and blue 1 and
                // carry penType 2.
                Assert.Equal(2, (int)firstReply["property"]["penType"]);
                Assert.Equal(16, (int)firstReply["property"]["colorG"]);
                Assert.Equal(1, (int)firstReply["property"]["colorB"]);

                // Recorded: the same pen is not reported again; a pointer type that is no pen is not reported.
                Assert.Null(companion.Next("ID_INNER_PEN_CHANGED", r => (int)r["handle"] == handles[0], 1500));
                // The pointer type is set on the window whose HWND equals the handle, outside any
                // command.
                AddIn.App.SlideShowWindows.Cast<SlideShowWindow>().Single(w => w.HWND == handles[0]).View.PointerType = (PpSlideShowPointerType)4;
                Assert.Null(companion.Next("ID_INNER_PEN_CHANGED", r => (int)r["handle"] == handles[0], 2500));
                companion.Send("ID_EXIT_PPTPLAY", handles[0]);
                companion.Send("ID_EXIT_PPTPLAY", handles[1]);
            }
        }
    }
}
