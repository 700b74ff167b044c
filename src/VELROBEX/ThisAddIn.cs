/*
 * Connects PowerPoint to an outside peer through a JSON command channel: it reports the open
 * documents, page changes and show exits, and it runs commands such as page moves, pen changes and
 * thumbnail export on the shows it may control. Startup hooks the PowerPoint application events,
 * the listener's command event and a 500 ms timer. Two lists are shared under locks. preList keeps
 * one record per presentation with its last page, pointer type and pen colour. presByStart holds
 * the full names of presentations whose show the peer may drive. Slow work is sent as task objects
 * to a named task queue, and a command is only acted on when its sender and guid match this
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using LogUtils;
using Newtonsoft.Json.Linq;
using PowerPointAddIn1;
using TaskQueueDemo;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
namespace VELROBEX
{

    public partial class ThisAddIn
    {
        /// <summary>
        /// One record per open presentation, found by exact comparison of fullname with
        /// Presentation.FullName. The constructor sets last to -1, so the first page position seen
        /// always counts as a change.
        /// </summary>
        public class PreInfo
        {
            /// <summary>
            /// Set from FullName or from a protected view SourceName. After a Save As,
            /// Application_PresentationSave changes it to the new name so later lookups still
            /// match.
            /// </summary>
            public String fullname;
            public int last;
            /// <summary>
            /// pen and rgb hold the last known pointer type and pen colour. SlideShowBegin fills
            /// them first, and then the results of the monitor tasks.
            /// </summary>
            public PowerPoint.Presentation pres;
            public PowerPoint.PpSlideShowPointerType pen;
            public int rgb;

            public PreInfo(string name)
            {
                this.fullname = name;
                this.last = -1;
            }
        }

        /// <summary>
        /// queue is taken by the name "pptPlugin" from a shared table, so the tasks added here run
        /// outside the event handlers. listen raises onRecvedJsonCommand for incoming JSON and
        /// sends replies through sendCommand.
        /// </summary>
        private static SampleLogger cur_logger = new SampleLogger("ThisAddIn");
        private TaskQueue queue = TaskQueueTable.Instance.GetTaskQueue("pptPlugin");
        private pptHelperPlugin.UdpListen listen = new pptHelperPlugin.UdpListen();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread pool thread, so the tick handler shares
        /// the lists with the PowerPoint event handlers and must lock them.
        /// </summary>
        private System.Timers.Timer monitorPenTimer = new System.Timers.Timer(500d);
        /// <summary>
        /// Only commands whose "from" value is in this array are accepted.
        /// </summary>
        private String[] fromValue = new String[] { "ID_APP_DRAVINOR" };
        /// <summary>
        /// image_dirs holds the export folders created by IDR_HH_FILE_EXPORT, which the finalizer
        /// deletes. presByStart holds the names of shows the peer may control.
        /// </summary>
        private List<String> image_dirs = new List<String>();
        private List<String> presByStart = new List<String>();
        /// <summary>
        /// Created anew each time the add-in loads and sent as "guid" in the document list. An
        /// incoming command must echo this value or "ANY".
        /// </summary>
        private Guid appInstGuid = Guid.NewGuid();
        private List<PreInfo> preList = new List<PreInfo>();
        private object missing = Type.Missing;
        /// <summary>
        /// lastMonitor is the round-robin position in presByStart used by the timer.
        /// prepareChangeFile is the name captured in PresentationBeforeSave, which PresentationSave
        /// uses to find the record to rename.
        /// </summary>
        private int lastMonitor;
        private String prepareChangeFile;

        /// <summary>
        /// Stops the timer, then deletes each recorded export folder with its contents. A failure
        /// on one folder is logged and the loop goes on to the others.
        /// </summary>
        ~ThisAddIn()
        {
            this.monitorPenTimer.Stop();
            foreach (String iter in image_dirs)
            {
                if (Directory.Exists(iter))
                {
                    try
                    {
                        Directory.Delete(iter, true);
                    }
                    catch (Exception ex)
                    {
                        cur_logger.Error(ex.ToString());
                    }
                }
            }
            cur_logger.Info("In ~ThisAddIn ...... the plugin will exit!");
        }
        /// <summary>
        /// Sends ID_GET_ALL_DOCUMENT with the Base64 full name of every open presentation, together
        /// with this instance's guid. The optional name is left out of the list because the
        /// presentation being closed can still appear in Application.Presentations when the call
        /// comes from PresentationCloseFinal.
        /// </summary>
        private void sendFileNames(String fileName = "")
        {
            //fileName要除去的文件名称。
            cur_logger.Info("sendFileNames: " + fileName);
            JObject tojs = new JObject();
            tojs["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";//音视频协议方案
            tojs["eventid"] = "ID_GET_ALL_DOCUMENT";//全部打开的文档
            tojs["from"] = "ID_APP_ASSISTANT_PLUGIN";//发送实体
            tojs["to"] = "ID_APP_DRAVINOR"; //接收实体二维码接收者标识根据information对应的标识
            JArray arr = new JArray();
            List<String> files = new List<string>();
            foreach (PowerPoint.Presentation item in Application.Presentations)
            {
                files.Add(item.FullName);
            }
            // With a blank name nothing is removed, so the default call lists every presentation.
            // Remove takes out only the first exact match.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                files.Remove(fileName);
            }
            foreach (String iter in files)
            {
                // Paths are sent in the form GetBase64 gives, not as raw text.
                arr.Add(iter.GetBase64());
            }
            JObject property = new JObject();
            property["files"] = arr;
            // The peer echoes this guid in later commands so that Listen_onRecvedCommand accepts
            // them.
            property["guid"] = this.appInstGuid.ToString();
            tojs["property"] = property;
            listen.sendCommand(tojs);
        }
        /// <summary>
        /// A protected view record is keyed by the window's SourceName and not by a FullName. The
        /// peer then receives the refreshed document list.
        /// </summary>
        private void Application_ProtectedViewWindowOpen(PowerPoint.ProtectedViewWindow ProtViewWindow)
        {
            cur_logger.Debug("in Application_ProtectedViewWindowOpen begin");
            lock (preList)
            {
                PreInfo item = new PreInfo(ProtViewWindow.SourceName);
                item.pres = ProtViewWindow.Presentation;
                preList.Add(item);
            }
            
            cur_logger.Debug("Curr preList: {}", preList);
            sendFileNames();
        }        

        /// <summary>
        /// Passes the closing presentation's name so that the list sent omits it.
        /// </summary>
        private void Application_PresentationCloseFinal(PowerPoint.Presentation Pres)
        {
            sendFileNames(Pres.FullName);
        }
        /*当演示文稿将要关闭时发生。参数Pres。一个有效的演示文稿对象，表示将要关闭的演示文稿
        */
        private void Application_PresentationClose(PowerPoint.Presentation Pres)
        {
        }
        private void Application_WindowActivate(PowerPoint.Presentation Pres,
    PowerPoint.DocumentWindow Wn)
        {

        }


        private void Application_ProtectedViewWindowBeforeClose(PowerPoint.ProtectedViewWindow Pres, PowerPoint.PpProtectedViewCloseReason ProtectedViewCloseReason, ref bool Cancel)
        {
        }

        /// <summary>
        /// Main command dispatcher. It filters by sender and guid, reads the window handle, and
        /// finds the running slide show window whose HWND matches. If that window's presentation is
        /// in presByStart, the first switch drives that show. Otherwise only the document-level
        /// commands in the second switch are served. For example, a command with no usable handle
        /// leaves handle at 0. Unless a show window has HWND 0, msgSlide stays null, isContain is
        /// false, and only ID_GET_ALL_DOCUMENT, ID_SLIDE_PLAY or ID_FILE_INFO by file name have any
        /// effect.
        /// </summary>
        private void Listen_onRecvedCommand(JObject command)
        {
            String message = Newtonsoft.Json.JsonConvert.SerializeObject(command);
            cur_logger.Info("In Listen_onRecvedCommand: " + message);

            String eventId = command["eventid"].ToString();
            String from = command["from"].ToString();
            // When no guid is found it becomes an empty string, which never equals the instance
            // guid or "ANY", so such a command is dropped on the next check.
            String guid = command.Contains("guid") ? command["guid"].ToString() : "";

            // Uses an exact, case-sensitive string comparison against fromValue.
            if (!fromValue.Contains(from)) return;

            if (guid != this.appInstGuid.ToString() && guid != "ANY") return;
            int handle = 0;
            try
            {
                // If parsing fails the error is logged and handle stays 0, and processing
                // continues without a matching window.
                handle = Convert.ToInt32(command["handle"].ToString());
            }
            catch (Exception ex)
            {
                cur_logger.Error(ex.ToString());
            }

            PowerPoint.SlideShowWindow msgSlide = null;
            try
            {
                // An exception while walking the show windows is logged and leaves msgSlide null,
                // which sends the command to the second switch.
                foreach (PowerPoint.SlideShowWindow item in Application.SlideShowWindows)
                {
                    if (item.HWND == handle)
                    {
                        msgSlide = item;
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                cur_logger.Error("PowerPoint.SlideShowWindow error: {}", e.ToString());
            }

            bool isContain = false;
            // isContain is only true when a window matched the handle and its presentation's full
            // name is listed in presByStart. This keeps the peer away from shows it did not start.
            lock (presByStart)
            {
                if (msgSlide != null)
                {
                    isContain = presByStart.Where(x => { return x == msgSlide.Presentation.FullName; }).Count() > 0;
                }
            }
            cur_logger.Info("Listen_onRecvedCommand::isContain: {}", isContain);
            if (isContain)
            {
                switch (eventId)
                {
                    // Stroke deletion uses setupViewPenTypeTaskEx with the arrow pointer. The
                    // later pen cases use setupViewPenTypeTask.
                    case "ID_ITEM_DELETE_STROKES":
                        {
                            setupViewPenTypeTaskEx cmd = new setupViewPenTypeTaskEx();
                            cmd.slide = msgSlide;
                            cmd.penType = PowerPoint.PpSlideShowPointerType.ppSlideShowPointerArrow;
                            queue.AddTask(cmd);
                        }
                        break;
                    // Answers with the window handle, the Base64 name, the hex of GetMd5 applied
                    // to the full name string, and the slide count.
                    case "ID_FILE_INFO":
                        {
                            JObject item = new JObject();
                            item["handle"] = msgSlide.HWND;//幻灯片句柄
                            item["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";//音视频协议方案
                            item["eventid"] = "ID_FILE_INFO";
                            item["from"] = "ID_APP_ASSISTANT_PLUGIN";//发送实体
                            item["to"] = "ID_APP_DRAVINOR"; //接收实体二维码接收者标识根据information对应的标识
                            JObject property = new JObject();
                            property["file"] = msgSlide.Presentation.FullName.GetBase64();
                            property["md5"] = msgSlide.Presentation.FullName.GetMd5().toHex();
                            property["total"] = msgSlide.Presentation.Slides.Count;
                            item["property"] = property;
                            listen.sendCommand(item);
                        }
                        break;
                    case "ID_SLIDE_ACTIVE":
                        {
                            msgSlide.Activate();
                        }
                        break;
                    // The master's width and height are rounded down to whole points. For example,
                    // 720.6 by 540.2 is sent as 720 and 540.
                    case "ID_GET_SLIDE_SIZE":
                        {
                            JObject item = new JObject();
                            item["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";//音视频协议方案
                            item["eventid"] = "ID_GET_SLIDE_SIZE";//获取PPT页面大小
                            item["from"] = "ID_APP_ASSISTANT_PLUGIN";//发送实体
                            item["to"] = "ID_APP_DRAVINOR"; //接收实体二维码接收者标识根据information对应的标识
                            JObject property = new JObject();
                            property["width"] = (int)Math.Floor(msgSlide.View.Slide.Master.Width);
                            property["height"] = (int)Math.Floor(msgSlide.View.Slide.Master.Height);
                            cur_logger.Debug("msgSlide.View.Slide.Master.Width: {}, msgSlide.View.Slide.Master.Height:{}", msgSlide.View.Slide.Master.Width, msgSlide.View.Slide.Master.Height);
                            item["property"] = property;
                            listen.sendCommand(item);
                        }
                        break;
                    // Exports thumbnails for slides from through to into the folder
                    // exportpath\md5. Forward slashes become backslashes before the paths are
                    // joined. IsSubFolderOf rejects any md5 that escapes or equals exportpath. For
                    // example, "..\x" resolves beside exportpath. An empty md5 makes Path.Combine
                    // return exportpath itself. A rooted md5 replaces exportpath in Path.Combine.
                    // All three are logged and nothing is exported.
                    case "IDR_HH_FILE_EXPORT":
                        {
                            JObject property = command["property"].ToObject<JObject>();
                            String exportpath = property["exportpath"].ToObject<String>();
                            String md5 = property["md5"].ToObject<String>();
                            String type = property["type"].ToObject<String>();
                            int width = property["width"].ToObject<int>();
                            int height = property["height"].ToObject<int>();
                            int fromIndex = property["from"].ToObject<int>();
                            int toIndex = property["to"].ToObject<int>();
                            exportpath = exportpath.Replace("/", "\\");
                            String toDir = Path.Combine(exportpath, md5);
                            if (!IsSubFolderOf(exportpath, toDir))
                            {
                                cur_logger.Error("IDR_HH_FILE_EXPORT: invalid export folder: {}", toDir);
                                break;
                            }
                            // The lock makes the existence check, the creation and the recording
                            // act as one step against other exports.
                            lock (this.image_dirs)
                            {
                                // Only a folder made here is deleted with the add-in.
                                if (!Directory.Exists(toDir))
                                {
                                    Directory.CreateDirectory(toDir);
                                    image_dirs.AppendOrIgnorecase(toDir);
                                }
                            }

                            // Queues one task per slide index, both ends included. For example,
                            // from 2 to 4 gives three tasks for slides 2, 3 and 4, and from
                            // greater than to gives none. Slides[i] uses PowerPoint's 1-based
                            // indexing. A bad index throws only for that slide, which is logged
                            // and skipped.
                            for (int i = fromIndex; i <= toIndex; i++)
                            {
                                try
                                {
                                    pptHelperPlugin.task.ExportSlideThubnailTask task = new pptHelperPlugin.task.ExportSlideThubnailTask();
                                    task.sender = this.listen;
                                    task.hwnd = handle;
                                    task.path = toDir;
                                    task.ext = type;
                                    task.width = width;
                                    task.height = height;
                                    task.index = i;
                                    task.slide = msgSlide.Presentation.Slides[i];
                                    // The reply goes back to the sender named in the command.
                                    task.to = from;
                                    queue.AddTask(task);
                                }
                                catch (Exception ex)
                                {
                                    cur_logger.Error(ex.ToString());
                                }
                            }
                        }
                        break;
                    // The page number comes from property "goto" and is applied by GotoPageTask on
                    // the queue, not here.
                    case "ID_SLIDE_GOTO":
                        {
                            JObject property = command["property"].ToObject<JObject>();
                            pptHelperPlugin.task.GotoPageTask task = new pptHelperPlugin.task.GotoPageTask();
                            task.slide = msgSlide;
                            task.at = property["goto"].ToObject<int>();
                            queue.AddTask(task);
                        }
                        break;
                    // The window is activated before it moves back one step, and the same is done
                    // before Next below.
                    case "ID_SLIDE_PRE":
                        {
                            msgSlide.Activate();
                            msgSlide.View.Previous();
                        }
                        break;
                    case "ID_SLIDE_NEXT":
                        {
                            msgSlide.Activate();
                            msgSlide.View.Next();
                        }
                        break;
                    // Sets the show to a black screen directly, without using the queue.
                    case "ID_PPT_SCREEN_BLACK":
                        {
                            msgSlide.View.State = PowerPoint.PpSlideShowState.ppSlideShowBlackScreen;
                        }
                        break;
                    // Ending the show raises SlideShowEnd, which removes the name from presByStart
                    // and reports ID_EXIT_PPTPLAY.
                    case "ID_EXIT_PPTPLAY":
                        {
                            msgSlide.View.Exit();
                        }
                        break;
                    // The eraser pointer is used for pixel deletion and the arrow for stroke
                    // selection.
                    case "ID_ITEM_DELETE_PIXEL":
                        {
                            setupViewPenTypeTask cmd = new setupViewPenTypeTask();
                            cmd.slide = msgSlide;
                            cmd.penType = PowerPoint.PpSlideShowPointerType.ppSlideShowPointerEraser;
                            queue.AddTask(cmd);
                        }
                        break;
                    case "ID_ITEM_STROKE_SELECT":
                        {
                            setupViewPenTypeTask cmd = new setupViewPenTypeTask();
                            cmd.slide = msgSlide;
                            cmd.penType = PowerPoint.PpSlideShowPointerType.ppSlideShowPointerArrow;
                            queue.AddTask(cmd);
                        }
                        break;
                    // Queues the pen pointer first, then a colour task, so the colour is applied
                    // after the pointer type on the same queue.
                    case "ID_ITEM_STROKE_SMOOTH":
                        {
                            setupViewPenTypeTask cmd = new setupViewPenTypeTask();
                            cmd.slide = msgSlide;
                            cmd.penType = PowerPoint.PpSlideShowPointerType.ppSlideShowPointerPen;
                            queue.AddTask(cmd);

                            JObject property = command["property"].ToObject<JObject>();
                            int colorR = property["colorR"].ToObject<int>();
                            int colorG = property["colorG"].ToObject<int>();
                            int colorB = property["colorB"].ToObject<int>();
                            setupPenColorTask task = new setupPenColorTask();
                            task.slide = msgSlide;
                            // Packs the colour with red in the low byte, the layout PowerPoint
                            // uses for RGB. For example, R 255, G 128, B 0 gives 255 + 32768 =
                            // 33023.
                            task.rgb = colorR + colorG * 256 + colorB * 256 * 256;
                            queue.AddTask(task);
                        }
                        break;
                }
            }
            else
            {
                // These commands work without a controllable show: listing documents, starting a
                // show by file name, and looking up a running show by file name.
                switch (eventId)
                {
                    case "ID_GET_ALL_DOCUMENT":
                        {
                            sendFileNames();
                        }
                        break;
                    // The two events share one case and are then split by eventId.
                    case "ID_SLIDE_PLAY":
                    case "ID_FILE_INFO":
                        {
                            if (eventId == "ID_SLIDE_PLAY")
                            {
                                // state stays false unless Run returned without throwing. A reply
                                // is always sent, also when no open presentation has that name.
                                bool base_open = false;
                                if (command.Contains("property"))
                                {
                                    JObject dict = command["property"].ToObject<JObject>();
                                    if (dict.Contains("file"))
                                    {
                                        // The Base64 name is decoded and compared exactly with
                                        // FullName, and only the first open presentation that
                                        // matches is used.
                                        String filename = dict["file"].ToObject<String>().fromBase64();
                                        foreach (PowerPoint.Presentation iter in Application.Presentations)
                                        {
                                            if (iter.FullName == filename)
                                            {
                                                try
                                                {
                                                    // Counted as started by command before Run, so that SlideShowBegin, raised in Run, records it.
                                                    lock (presByStart)
                                                    {
                                                        presByStart.AppendOrIgnorecase(filename);
                                                    }
                                                    iter.SlideShowSettings.Run();
                                                    base_open = true;
                                                }
                                                catch (Exception ex)
                                                {
                                                    cur_logger.Error(ex.ToString());
                                                }
                                                // The loop stops at the first match whether Run
                                                // succeeded or failed.
                                                break;
                                            }
                                        }

                                    }
                                }
                                JObject item = new JObject();
                                item["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";//音视频协议方案
                                item["eventid"] = "ID_SLIDE_PLAY";
                                item["from"] = "ID_APP_ASSISTANT_PLUGIN";//发送实体
                                item["to"] = "ID_APP_DRAVINOR"; //接收实体二维码接收者标识根据information对应的标识
                                JObject property = new JObject();
                                property["state"] = base_open;
                                item["property"] = property;
                                listen.sendCommand(item);
                            }
                            else if (eventId == "ID_FILE_INFO")
                            {
                                // Looks for a running show of the named file. If none exists,
                                // handle and total are sent as 0.
                                if (command.Contains("property"))
                                {
                                    JObject dict = command["property"].ToObject<JObject>();
                                    if (dict.Contains("file"))
                                    {
                                        String filename = dict["file"].ToObject<String>().fromBase64();
                                        int hwnd = 0;
                                        int total = 0;
                                        foreach (PowerPoint.SlideShowWindow iter in Application.SlideShowWindows)
                                        {
                                            if (iter.Presentation.FullName == filename)
                                            {
                                                hwnd = iter.HWND;
                                                total = iter.Presentation.Slides.Count;
                                                break;
                                            }
                                        }
                                        JObject item = new JObject();
                                        item["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";//音视频协议方案
                                        item["eventid"] = "ID_FILE_INFO";
                                        item["from"] = "ID_APP_ASSISTANT_PLUGIN";//发送实体
                                        item["to"] = "ID_APP_DRAVINOR"; //接收实体二维码接收者标识根据information对应的标识
                                        JObject property = new JObject();
                                        property["file"] = filename.GetBase64();
                                        property["md5"] = filename.GetMd5().toHex();
                                        property["total"] = total;
                                        property["handle"] = hwnd;
                                        item["property"] = property;
                                        listen.sendCommand(item);
                                    }
                                }
                            }


                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Tells whether dir lies strictly inside baseDir. Both paths are made full and stripped of
        /// trailing separators. dir must then start with base plus a separator, ignoring case, and
        /// have at least one character after it. For example, with base C:\out, C:\out\ab passes,
        /// while C:\outx\ab and C:\out fail. An empty baseDir means the current directory.
        /// </summary>
        private static bool IsSubFolderOf(String baseDir, String dir)
        {
            char[] seps = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            String fullBase = Path.GetFullPath(String.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd(seps);
            String fullDir = Path.GetFullPath(dir).TrimEnd(seps);
            return fullDir.Length > fullBase.Length + 1
                && fullDir.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
        /*当演示文稿(文档)经过“另存为”被保存时发生。参数Pres。一个有效的演示文稿对象，表示已被保存的演示文稿
        */
        private void Application_PresentationSave(PowerPoint.Presentation Pres)
        {
            // Renames the record captured by PresentationBeforeSave to the saved FullName, then
            // resends the list. If no earlier name was captured or nothing matches, no record is
            // renamed.
            cur_logger.Debug("in Application_PresentationSave. begin");
            lock (preList)
            {
                PreInfo item = preList.Where(x => { return x.fullname == prepareChangeFile; }).FirstOrDefault();
                if (item != null)
                {
                    item.fullname = Pres.FullName;
                }

            }
            cur_logger.Debug("in Application_PresentationSave after lock");
            sendFileNames();
            cur_logger.Debug("in Application_PresentationSave end");
        }
        /*
         * 当演示文稿(文档)已被 保存之前发生。参数Pres。表示将要被保存的演示文稿Cancel。布尔值，设置为TRUE以取消命令行为。它的默认值是FALSE。 */
        private void Application_PresentationBeforeSave(PowerPoint.Presentation Pres, ref bool Cancel)
        {
            // Only stores the name for PresentationSave. Cancel is left unchanged, so the save
            // always goes ahead.
            prepareChangeFile = Pres.FullName;
        }
        /*
        在所有已打开的演示文稿(文档)关闭之前发生。参数Pres。将要关闭的演示文稿(文档)。Cancel。布尔值，设置为True取消命令。缺省为False。 */
        private void Application_PresentationBeforeClose(PowerPoint.Presentation Pres, ref bool Cancel)
        {
            // Removes only the first record whose fullname equals the closing presentation's
            // FullName.
            cur_logger.Debug("in Application_PresentationBeforeClose.");
            lock (preList)
            {
                PreInfo item = preList.Where(x => { return x.fullname == Pres.FullName; }).FirstOrDefault();
                if (item != null)
                {
                    preList.Remove(item);
                }
            }
            cur_logger.Debug("in Application_PresentationBeforeClose end");
        }
        /*
        当打开一个演示文稿(文档)时发生。参数Pres。打开的有效演示文稿(文档)。 */
        private void Application_AfterPresentationOpen(PowerPoint.Presentation Pres)
        {
            // An opened file gets a record but is not added to presByStart. The peer cannot drive
            // its show until ID_SLIDE_PLAY starts it.
            cur_logger.Debug("in Application_AfterPresentationOpen. begin");
            lock (preList)
            {
                PreInfo item = new PreInfo(Pres.FullName);
                item.pres = Pres;
                preList.Add(item);
            }
            cur_logger.Info("Application_AfterPresentationOpen.  after lock");
            sendFileNames();
            cur_logger.Debug("in Application_AfterPresentationOpen end");
        }
        /*
        新建一个演示文稿(文档)后发生。参数Pres。新演示文稿(文档)。 */
        private void Application_AfterNewPresentation(PowerPoint.Presentation Pres)
        {
            // A new presentation is also added to presByStart, so its show can be controlled
            // without an ID_SLIDE_PLAY.
            cur_logger.Debug("in Application_AfterNewPresentation. begin");
            lock (preList)
            {
                PreInfo item = new PreInfo(Pres.FullName);
                item.pres = Pres;
                preList.Add(item);
            }

            lock (this.presByStart)
            {
                presByStart.AppendOrIgnorecase(Pres.FullName);
            }
            cur_logger.Info("Application_AfterNewPresentation.  after lock");
            sendFileNames();
            cur_logger.Debug("in Application_AfterNewPresentation end");
        }
        /// <summary>
        /// Each tick checks one started presentation in round-robin order. It finds that
        /// presentation's show window and queues a MonitorPenTypeColorTask carrying the last known
        /// pen and colour. For example, with three names and lastMonitor at 0, the ticks check
        /// index 1, then 2, then 0. With a single name, (0 + 1) % 1 always picks index 0. Any
        /// exception in a tick is logged and the next tick carries on.
        /// </summary>
        private void MonitorPenTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                {
                    if (presByStart.Count() > 0)
                    {
                        lock (presByStart)
                        {
                            // The modulo keeps the index in range after entries are removed. For
                            // example, lastMonitor at 2 with two names left gives 3 % 2 = 1.
                            int next = (this.lastMonitor + 1) % presByStart.Count();
                            String lastMonitorFile = presByStart.ElementAt(next);
                            this.lastMonitor = next;
                            PowerPoint.SlideShowWindow msgSlide = null;
                            try
                            {
                                foreach (PowerPoint.SlideShowWindow item in Application.SlideShowWindows)
                                {

                                    if (item.Presentation.FullName == lastMonitorFile)
                                    {
                                        msgSlide = item;
                                        break;
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                cur_logger.Error(ex.ToString());
                            }

                            if (msgSlide != null)
                            {
                                MonitorPenTypeColorTask task = new MonitorPenTypeColorTask();
                                task.sender = this.listen;
                                task.msgSlide = msgSlide;
                                lock (preList)
                                {
                                    PreInfo res = preList.Where(x => { return x.fullname == lastMonitorFile; }).First();
                                    task.last = res.pen;
                                    task.rgb = res.rgb;
                                }
                                // Every tick creates a new task and subscribes it, so each change
                                // report comes back through MonitorTask_SlidePenColorChangedEvent.
                                task.SlidePenColorChangedEvent += MonitorTask_SlidePenColorChangedEvent;
                                queue.AddTask(task);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cur_logger.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Stores the reported pointer type and colour in the matching record. An unknown name
        /// gives null, which IndexOf reports as -1, so it is ignored.
        /// </summary>
        void MonitorTask_SlidePenColorChangedEvent(String fullname, PowerPoint.PpSlideShowPointerType pen, int rgb)
        {
            cur_logger.Info("in MonitorTask_SlidePenColorChangedEvent");
            lock (preList)
            {
                PreInfo res = preList.Where(x => { return x.fullname == fullname; }).FirstOrDefault();
                int itemIndex = preList.IndexOf(res);
                cur_logger.Info("itemIndex: {}", itemIndex);
                if (itemIndex >= 0)
                {
                    res.pen = pen;
                    res.rgb = rgb;
                }
            }
            cur_logger.Debug("in MonitorTask_SlidePenColorChangedEvent end");
        }
        /*
        当幻灯片动画时发生。参数Wn。已经被动画的幻灯片
        */
        private void Application_SlideShowNextBuild(PowerPoint.SlideShowWindow Wn)
        {
            // Sends ID_PAGE_INFO only for started shows, and only when CurrentShowPosition differs
            // from the stored last value. Animation builds within the same slide keep the position
            // and send nothing. For example, last 3 and position 4 send total and currentindex 4,
            // and last becomes 4.
            bool changed = false;
            bool shouldUpdate = false;
            lock (presByStart)
            {
                shouldUpdate = presByStart.Where(x => { return x == Wn.Presentation.FullName; }).Count() > 0;
            }
            cur_logger.Info("Application_SlideShowNextBuild::isContain: {}", shouldUpdate);
            if (!shouldUpdate) return;
            lock (preList)
            {
                PreInfo item = preList.Where(x => { return x.fullname == Wn.Presentation.FullName; }).FirstOrDefault();
                if (item != null && item.last != Wn.View.CurrentShowPosition)
                {
                    item.last = Wn.View.CurrentShowPosition;
                    changed = true;
                }
            }
            cur_logger.Info("Application_SlideShowNextBuild::isChanged: {}", changed);
            if (changed)
            {
                try
                {
                    JObject item = new JObject();
                    item["handle"] = Wn.HWND;
                    item["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";//音视频协议方案
                    item["eventid"] = "ID_PAGE_INFO";
                    item["from"] = "ID_APP_ASSISTANT_PLUGIN";//发送实体
                    item["to"] = "ID_APP_DRAVINOR"; //接收实体二维码接收者标识根据information对应的标识
                    JObject property = new JObject();
                    property["total"] = Wn.Presentation.Slides.Count;
                    property["currentindex"] = Wn.View.CurrentShowPosition;
                    item["property"] = property;
                    listen.sendCommand(item);
                }
                catch (Exception ex)
                {
                    cur_logger.Error(ex.ToString());
                }
            }
        }
        /*
        当退出全屏(幻灯片放映模式/视图)幻灯片放映前发生。参数Pres。退出放映的幻灯片对象
        */
        private void Application_SlideShowEnd(PowerPoint.Presentation Pres)
        {
            cur_logger.Info("in Application_SlideShowEnd");
            bool shouldUpdate = false;
            lock (presByStart)
            {
                shouldUpdate = presByStart.Contains(Pres.FullName);
                presByStart.Remove(Pres.FullName);
            }
            cur_logger.Info("Application_SlideShowEnd::isContain: {} ", shouldUpdate);
            if (shouldUpdate)
            {
                try
                {
                    JObject item = new JObject();
                    item["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";//音视频协议方案
                    item["eventid"] = "ID_EXIT_PPTPLAY";
                    item["from"] = "ID_APP_ASSISTANT_PLUGIN";//发送实体
                    item["to"] = "ID_APP_DRAVINOR"; //接收实体二维码接收者标识根据information对应的标识
                    // The Base64 path is sent at the top level as "filepath", not inside
                    // "property".
                    item["filepath"] = Pres.FullName.GetBase64();//文件路径
                    listen.sendCommand(item);
                }
                catch (Exception ex)
                {
                    cur_logger.Error(ex.ToString());
                }
            }
            cur_logger.Debug("in Application_SlideShowEnd end.");
        }
        /*
        当幻灯片放映第一次开始时发生。参数Wn。幻灯片放映窗口
        */
        private void Application_SlideShowBegin(PowerPoint.SlideShowWindow Wn)
        {
            cur_logger.Debug("in Application_SlideShowBegin");
            int count = 0;
            lock (presByStart)
            {
                count = presByStart.Where(x => { return x == Wn.Presentation.FullName; }).Count();
            }
            cur_logger.Info("Application_SlideShowBegin::count: {} ", count);
            if (count > 0)
            {
                lock (preList)
                {
                    PreInfo item = preList.Where(x => { return x.fullname == Wn.Presentation.FullName; }).FirstOrDefault();
                    if (item != null)
                    {
                        item.last = Wn.View.CurrentShowPosition;
                        item.pen = Wn.View.PointerType;
                        item.rgb = Wn.View.PointerColor.RGB;
                    }
                }
            }
            cur_logger.Debug("in Application_SlideShowBegin end");
        }
        /// <summary>
        /// All handlers are attached before the timer starts, so the first tick already finds the
        /// command and change handlers in place.
        /// </summary>
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            Application.AfterPresentationOpen += Application_AfterPresentationOpen;
            Application.AfterNewPresentation += Application_AfterNewPresentation;
            Application.ProtectedViewWindowOpen += Application_ProtectedViewWindowOpen;
            Application.ProtectedViewWindowBeforeClose += Application_ProtectedViewWindowBeforeClose;
            Application.PresentationBeforeSave += Application_PresentationBeforeSave;
            Application.PresentationSave += Application_PresentationSave;
            Application.PresentationBeforeClose += Application_PresentationBeforeClose;
            Application.PresentationClose += Application_PresentationClose;
            Application.PresentationCloseFinal += Application_PresentationCloseFinal;
            Application.WindowActivate += Application_WindowActivate;
            Application.SlideShowBegin += Application_SlideShowBegin;
            Application.SlideShowNextBuild += Application_SlideShowNextBuild;
            Application.SlideShowEnd += Application_SlideShowEnd;
            listen.onRecvedJsonCommand += Listen_onRecvedCommand;
            monitorPenTimer.Elapsed += MonitorPenTimer_Elapsed;
            monitorPenTimer.Start();
        }
        /// <summary>
        /// Nothing runs here. The export folders are removed by the finalizer instead.
        /// </summary>
        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            // FinishInitialization calls this before OnStartup, so ThisAddIn_Startup is attached
            // before Startup is raised.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion

    }
}
