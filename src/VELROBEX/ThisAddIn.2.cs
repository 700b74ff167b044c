using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using System.Timers;
using System.Threading;
using System.IO;
using Newtonsoft.Json.Linq;
using pptHelperPlugin;
using PowerPointAddIn1;
using TaskQueueDemo;
using pptHelperPlugin.task;



namespace VELROBEX
{
    public partial class ThisAddIn
    {
        public partial class PreInfo
        {
            public PreInfo(string name)
            {
                fullname = name;
                last = -1;
            }
        }

        ~ThisAddIn()
        {
            monitorPenTimer.Stop();
            foreach (String s in imageDir)
                Directory.Delete(s, true);
        }

        void sendFileNames(String fileName="")
        {
            JObject jsonObj = new JObject();
            jsonObj["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";
            jsonObj["eventid"] = "ID_GET_ALL_DOCUMENT";
            jsonObj["from"] = "ID_APP_ASSISTANT_PLUGIN";
            jsonObj["to"] = "ID_APP_DRAVINOR";
      
            
            JArray jsonarray = new JArray();
            List<String> allfiles = new List<string>();
            foreach (Presentation p in Application.Presentations)
                allfiles.Add(p.FullName);
            if (!String.IsNullOrWhiteSpace(fileName))
                allfiles.Remove(fileName);
            
            foreach (String s in allfiles)
                jsonarray.Add(s.GetBase64());


            JObject jsonProperty = new JObject();
            jsonProperty["files"] = jsonarray;
            jsonObj["property"] = jsonProperty;
            listen.sendCommand(jsonObj);
        }

        private void Application_ProtectedViewWindowOpen(ProtectedViewWindow ProtViewWindow)
        {
            lock (preList)
            {
                preList.Add(new PreInfo(ProtViewWindow.SourceName) { pres = ProtViewWindow.Presentation }); 
            }
            sendFileNames();
        }

        private void Application_PresentationCloseFinal(Presentation Pres)
        {
            sendFileNames(Pres.FullName);
        }

        private void Application_PresentationClose(Presentation Pres)
        {
            
        }
        private void Listen_onRecvedCommand(JObject command)
        {
            String eventid = command["eventid"].ToString();
            String from = command["from"].ToString();
            if (!fromValue.Contains(from))
                return;

            int handle = 0;
            try
            {
                handle = Convert.ToInt32(command["handle"].ToString());
            }
            catch (Exception)
            {             
            }

            Microsoft.Office.Interop.PowerPoint.SlideShowWindow msgSlide = null;
            try
            {
                foreach (Microsoft.Office.Interop.PowerPoint.SlideShowWindow slide in Application.SlideShowWindows)
                    if (slide.HWND == handle)
                    {
                        msgSlide = slide;
                        break;
                    }
            }
            catch (Exception)
            {
                
            }

            bool processable = false;
            
            // 对由命令启动播放的文件进行操作
            lock(presByStart)
            {
                  if (msgSlide != null)
                  {
                        // 是否是正在播放的pptx                           count!=0
                        processable = presByStart.Where(x => { return x == msgSlide.Presentation.FullName; }).Count() > 0;
                  }
            }
            
            if (processable)
            {
                switch (eventid)
                {
                case "ID_ITEM_DELETE_STROKES":
                {
                    setupViewPenTypeTaskEx task = new setupViewPenTypeTaskEx();
                    task.slide = msgSlide;
                    task.penType = PpSlideShowPointerType.ppSlideShowPointerArrow;
                    queue.AddTask(task);
                }
                break;
                case "ID_FILE_INFO":
                    {
                        #region  ///打包发送文档的信息
                        JObject jsonObj = new JObject();
                        jsonObj["handle"] = msgSlide.HWND; 
                        jsonObj["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";
                        jsonObj["eventid"] = "ID_FILE_INFO";
                        jsonObj["from"] = "ID_APP_ASSISTANT_PLUGIN";
                        jsonObj["to"] = "ID_APP_DRAVINOR";
          
                        
                        JObject jsonProperty = new JObject();

                        jsonProperty["file"] = msgSlide.Presentation.FullName.GetBase64();
                        jsonProperty["md5"] = msgSlide.Presentation.FullName.GetMd5().GetBase64();
                        jsonProperty["total"] = msgSlide.Presentation.Slides.Count;

                        jsonObj["property"] = jsonProperty;
                        listen.sendCommand(jsonObj);
                        #endregion
                    }
                    break;

                case "ID_SLIDE_ACTIVE":
                     msgSlide.Activate();
                    break;

                case "ID_GET_SLIDE_SIZE"://  获取尺寸
                    {
                        #region
                        JObject jsonObj = new JObject();
                        jsonObj["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";
                        jsonObj["eventid"] = "ID_GET_SLIDE_SIZE";
                        jsonObj["from"] = "ID_APP_ASSISTANT_PLUGIN";
                        jsonObj["to"] = "ID_APP_DRAVINOR";

                        JObject jsonProperty = new JObject();
                        jsonProperty["width"] = (int)Math.Floor(msgSlide.View.Slide.Master.Width);
                        jsonProperty["height"] = (int)Math.Floor(msgSlide.View.Slide.Master.Height);

                        jsonObj["property"] = jsonProperty;

                        listen.sendCommand(jsonObj);
                        #endregion
                    }
                    break;

                case "IDR_HH_FILE_EXPORT":
                    {
                        #region
                        JObject recvProperty = (command["property"]).ToObject<JObject>();
                        String exportpath = (String)recvProperty["exportpath"].ToObject<String>();
                        String md5 = (String)recvProperty["md5"].ToObject<String>();
                        String type = (String)recvProperty["type"].ToObject<String>();     
                        int width = recvProperty["width"].ToObject<int>();
                        int height = recvProperty["height"].ToObject<int>();
                        int fromtmp = recvProperty["from"].ToObject<int>();
                        int totmp = recvProperty["to"].ToObject<int>();

                        // 替换/
                        exportpath = exportpath.Replace("/", "\\");

                        // 保存
                        String expdir = System.IO.Path.Combine(exportpath, md5);
                        if (!IsInsideFolder(exportpath, expdir))
                            break;
                        lock (imageDir)
                        {
                            if (!Directory.Exists(expdir))
                            {
                                Directory.CreateDirectory(expdir);
                                imageDir.AppendOrIgnorecase(expdir);
                            }
                        }

                        // 发送导出图片的任务
                        for (int i = fromtmp; i <= totmp; i++)
                        {
                            try
                            {
                                ExportSlideThubnailTask task = new ExportSlideThubnailTask();
                                task.sender = listen;
                                task.hwnd = handle;
                                task.path = expdir;
                                task.ext = type;
                                task.width = width;
                                task.height = height;
                                task.index = i;
                                task.slide = msgSlide.Presentation.Slides[i];
                                task.to = from;
                                queue.AddTask(task);

                            }
                            catch (Exception)
                            {
                            }
                        }
                        #endregion
                    }
                    break;

                case "ID_SLIDE_GOTO"://跳转到指定页
                    {
                        JObject recvProperty = (command["property"]).ToObject<JObject>();
                        GotoPageTask task = new GotoPageTask();
                        task.slide = msgSlide;
                        task.at = (int)recvProperty["goto"].ToObject<Int32>();
                        queue.AddTask(task);
                    }
                    break;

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

                case "ID_PPT_SCREEN_BLACK":
                    msgSlide.View.State = Microsoft.Office.Interop.PowerPoint.PpSlideShowState.ppSlideShowBlackScreen;
                    break;
                case "ID_EXIT_PPTPLAY":
                    {
                        msgSlide.View.Exit();
                    }
                    break;

                case "ID_ITEM_DELETE_PIXEL":
                    {
                        setupViewPenTypeTask task = new setupViewPenTypeTask();
                        task.slide = msgSlide;
                        task.penType = PpSlideShowPointerType.ppSlideShowPointerEraser;
                        queue.AddTask(task);
                    }
                    break;

                case "ID_ITEM_STROKE_SELECT":
                    {
                        setupViewPenTypeTask task = new setupViewPenTypeTask();
                        task.slide = msgSlide;
                        task.penType = PpSlideShowPointerType.ppSlideShowPointerArrow;
                        queue.AddTask(task);
                    }
                    break;
                case "ID_ITEM_STROKE_SMOOTH":
                    {
                        setupViewPenTypeTask task = new setupViewPenTypeTask();
                        task.slide = msgSlide;
                        task.penType = PpSlideShowPointerType.ppSlideShowPointerPen;
                        queue.AddTask(task);


                        // 设置颜色
                        {
                            JObject recvProperty = (command["property"]).ToObject<JObject>();
                            int colorR = recvProperty["colorR"].ToObject<int>();
                            int colorG = recvProperty["colorG"].ToObject<int>();
                            int colorB = recvProperty["colorB"].ToObject<int>();
                            int rgb = colorR+ colorG * 256 + colorB * 256 * 256;
                            setupPenColorTask colorTask = new setupPenColorTask();
                            colorTask.slide = msgSlide;
                            colorTask.rgb = rgb;
                            queue.AddTask(colorTask);
                        }

                    }
                    break;
                default:
                    break;
                }
            }
            else
            {
                switch (eventid)
                {
                    //指定文档全屏显示的同时，handle==0
                    case "ID_SLIDE_PLAY":
                        {
                            bool ret = false;
                            if (command.Contains("property"))
                            {
                                JObject recvProperty = (command["property"]).ToObject<JObject>();
                                if (recvProperty.Contains("file"))
                                {
                                    String file = (recvProperty["file"]).ToObject<String>().fromBase64();
                                    foreach (Microsoft.Office.Interop.PowerPoint.Presentation pres in Application.Presentations)
                                    {
                                        if (pres.FullName == file)
                                        {
                                            try
                                            {
                                                // 全屏显示
                                                pres.SlideShowSettings.Run();

                                                // 进设置列表
                                                lock (presByStart)
                                                {
                                                    presByStart.AppendOrIgnorecase(file);
                                                }
                                                ret = true;
                                                break;
                                            }
                                            catch (Exception)
                                            {
                                                break;
                                            }

                                        }

                                    }
                                }
                            }
                            JObject jsonObj = new JObject();
                            jsonObj["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";
                            jsonObj["eventid"] = "ID_SLIDE_PLAY";
                            jsonObj["from"] = "ID_APP_ASSISTANT_PLUGIN";
                            jsonObj["to"] = "ID_APP_DRAVINOR";

                            JObject jsonProperty = new JObject();
                            jsonProperty["state"] = ret;
                            jsonObj["property"] = jsonProperty;
                            listen.sendCommand(jsonObj);
                        }
                        break;

                    case "ID_GET_ALL_DOCUMENT":
                        sendFileNames();
                        break;

                    // 获取非全屏方式打开的文档的信息
                    case "ID_FILE_INFO":
                        {
                            if (command.Contains("property"))
                            {
                                JObject recvProperty = (command["property"]).ToObject<JObject>();
                                if (recvProperty.Contains("file"))
                                {
                                    String file = (recvProperty["file"]).ToObject<String>().fromBase64();
                                    int fileHandle = 0;
                                    int total = 0;
                                    foreach (Microsoft.Office.Interop.PowerPoint.SlideShowWindow slide in Application.SlideShowWindows)
                                    {
                                        if (slide.Presentation.FullName == file)
                                        {
                                            fileHandle = slide.HWND;
                                            total = slide.Presentation.Slides.Count;
                                            break;
                                        }
                                    }

                                    {
                                        #region  ///打包发送文档的信息
                                        JObject jsonObj = new JObject();
                                        jsonObj["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";
                                        jsonObj["eventid"] = "ID_FILE_INFO";
                                        jsonObj["from"] = "ID_APP_ASSISTANT_PLUGIN";
                                        jsonObj["to"] = "ID_APP_DRAVINOR";

                                        JObject jsonProperty = new JObject();

                                        jsonProperty["file"] = file.GetBase64();
                                        jsonProperty["md5"] = file.GetMd5().toHex();
                                        jsonProperty["total"] = total;
                                        jsonProperty["handle"] = fileHandle;

                                        jsonObj["property"] = jsonProperty;
                                        listen.sendCommand(jsonObj);
                                        #endregion
                                    }
                                }
                            }              
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private static bool IsInsideFolder(String baseDir, String path)
        {
            try
            {
                String root = System.IO.Path.GetFullPath(String.IsNullOrEmpty(baseDir) ? "." : baseDir)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                    + System.IO.Path.DirectorySeparatorChar;
                String full = System.IO.Path.GetFullPath(path);
                return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Application_PresentationSave(Presentation Pres)
        {
            lock (preList)
            {
                var index = preList.Where(x=>x.fullname==prepareChangeFile).FirstOrDefault();
                if (index!=null)
                {
                    var p = preList.IndexOf(index);
                    index.fullname = Pres.FullName;
                    preList[p] = index;
                }
            }

            sendFileNames();
        }

        private void Application_PresentationBeforeSave(Presentation Pres, ref bool Cancel)
        {
            prepareChangeFile = Pres.FullName;
        }

        private void Application_PresentationBeforeClose(Presentation Pres, ref bool Cancel)
        {
            lock (preList)
            {
                var index = preList.Where(x=>x.fullname==Pres.FullName).FirstOrDefault();
                if (index!=null)
                    {
                    preList.Remove(index);
                }
               
            }
        }

        private void Application_AfterPresentationOpen(Presentation Pres)
        {
            lock (preList)
            {
                preList.Add(new PreInfo(Pres.FullName) {pres = Pres }); 
            }

            sendFileNames();
        }

        private void Application_AfterNewPresentation(Presentation Pres)
        {
            lock (preList)
            {
                preList.Add(new PreInfo(Pres.FullName) {pres = Pres }); 
            }
            sendFileNames();
        }

        private void MonitorPenTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (presByStart.Count() > 0)
                {
                    lock (presByStart)
                    {
                        // 轮流监控
                        int next = (lastMonitor + 1) % presByStart.Count();
                        var lastMonitorFile = presByStart.ElementAt(next);
                        lastMonitor = next;

                        // 查找slide
                        Microsoft.Office.Interop.PowerPoint.SlideShowWindow readMsgSlide = null;
                        try
                        {
                            foreach (Microsoft.Office.Interop.PowerPoint.SlideShowWindow tmp in Application.SlideShowWindows)
                            {
                                if (tmp.Presentation.FullName == lastMonitorFile)
                                {
                                    readMsgSlide = tmp;
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // 发送监控画笔的任务
                        if (readMsgSlide != null)
                        {
                            MonitorPenTypeColorTask task = new MonitorPenTypeColorTask();
                            task.sender = listen;
                            task.msgSlide = readMsgSlide;


                            // 更新task信息
                            PreInfo target = preList.Where(x => { return x.fullname == lastMonitorFile; }).First();
                            task.last = target.pen;
                            task.rgb = target.rgb;
                            task.SlidePenColorChangedEvent += MonitorTask_SlidePenColorChangedEvent;
 
                            queue.AddTask(task); 
                        }             
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        private void MonitorTask_SlidePenColorChangedEvent(string fullname, PpSlideShowPointerType pen, int rgb)
        {
            lock (preList)
            {
                PreInfo target = preList.Where(x => { return x.fullname == fullname; }).FirstOrDefault();
                int index = preList.IndexOf(target);
                if (index >= 0)
                {
                    PreInfo t = preList[index];
                    t.pen = pen;
                    t.rgb = rgb;
                    preList[index] = t;
                }
            }
        }

        private void Application_SlideShowNextBuild(SlideShowWindow Wn)
        {

            // 确定是否应该发送页面变换的信息
            bool send = false;
            bool find = false;
            lock (presByStart)
            {
                // 是由命令启动播放的ppt
                find = presByStart.Where(x => { return x == Wn.Presentation.FullName; }).Count() > 0;
            }
            if (find)
            {
                lock (preList)
                {
                    PreInfo target = preList.Where(x => { return x.fullname == Wn.Presentation.FullName; }).FirstOrDefault();
                    if (target != null)
                    {
                        if (Wn.View.CurrentShowPosition != target.last)
                        {
                            target.last = Wn.View.CurrentShowPosition;
                            send = true;
                        }
                    }
                }

                if (send)
                {
                    try
                    {
                        JObject jsonObj = new JObject();
                        jsonObj["handle"] = Wn.HWND;
                        jsonObj["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";
                        jsonObj["eventid"] = "ID_PAGE_INFO";
                        jsonObj["from"] = "ID_APP_ASSISTANT_PLUGIN";
                        jsonObj["to"] = "ID_APP_DRAVINOR";

                        JObject jsonProperty = new JObject();
                        jsonProperty["total"] = Wn.Presentation.Slides.Count;
                        jsonProperty["currentindex"] = Wn.View.CurrentShowPosition;
                        jsonObj["property"] = jsonProperty;
                        listen.sendCommand(jsonObj);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        private void Application_SlideShowEnd(Presentation Pres)
        {
            bool find = false;
            lock (presByStart)
            {
                find = presByStart.Contains(Pres.FullName);
                presByStart.Remove(Pres.FullName);
            }

            if (find)
            {
                try
                {
                    JObject jsonObj = new JObject();
                    jsonObj["scenario"] = "ID_SCENARIO_BRINEVIA_PPT";
                    jsonObj["eventid"] = "ID_EXIT_PPTPLAY";
                    jsonObj["from"] = "ID_APP_ASSISTANT_PLUGIN";
                    jsonObj["to"] = "ID_APP_DRAVINOR";
                    jsonObj["filepath"] = Pres.FullName.GetBase64();
                    listen.sendCommand(jsonObj);
                }
                catch (Exception)
                {
                }
            }
        }

        private void Application_SlideShowBegin(SlideShowWindow Wn)
        {
            // 记录第一次的位置
            var processable = presByStart.Where(x => { return x == Wn.Presentation.FullName; }).Count() > 0;
            if (processable)
            {
                lock (preList)
                {
                    PreInfo target = preList.Where(x => { return x.fullname == Wn.Presentation.FullName; }).FirstOrDefault();
                    if (target != null){
                        target.last = Wn.View.CurrentShowPosition;
                        target.pen = Wn.View.PointerType;
                        target.rgb = Wn.View.PointerColor.RGB;
                        var p = preList.IndexOf(target);
                        preList[p] = target;
                    }
                }
            }
        }


        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
        }
        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private TaskQueue queue = TaskQueueTable.Instance.GetTaskQueue("pptPlugin");
        private UdpListen listen = new UdpListen();
        private System.Timers.Timer monitorPenTimer = new System.Timers.Timer(500);
        string[] fromValue = new String[] { "ID_APP_DRAVINOR" };
        List<String> imageDir = new List<string>();
        List<String> presByStart = new List<string>();
        List<PreInfo> preList = new List<PreInfo>();
        object missing = Type.Missing;

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
