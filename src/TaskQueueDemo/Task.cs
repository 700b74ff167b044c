/*
 * Base for units of work that each run once on their own background thread. Start raises Started
 * on the caller's thread, then runs PerformTask on a new thread. Subclasses do their work and call
 * base.PerformTask, whose OnFinished raises Finished, the signal TaskQueue waits for before
 * starting the next task. Abort logs, waits up to one second for the thread, then aborts it.
 */
using System;
using System.Threading;

namespace TaskQueueDemo
{
    public abstract class Task
    {
        protected Thread thread;
        private bool aborting;
        protected string taskName;

        public delegate void AddLogEventHandler(string text);
        public delegate void ProgressEventHandler(int percentFinished);

        public event ProgressEventHandler Progress;
        public event AddLogEventHandler AddLog;
        public event EventHandler Started;
        public event EventHandler Finished;

        public bool IsAborting
        {
            get
            {
                return aborting;
            }
            private set
            {
                aborting = value;
            }
        }

        protected Task()
        {
        }

        protected Task(string name)
        {
            taskName = name;
        }

        public string TaskName
        {
            get
            {
                return taskName;
            }
        }

        public void Start(object param)
        {
            OnStart();
            thread = new Thread(new ParameterizedThreadStart(PerformTask));
            // A background thread does not keep the process alive when it ends.
            thread.IsBackground = true;
            thread.Start(param);
        }

        protected virtual void PerformTask(object param)
        {
            try
            {
                // Finished handlers run on this worker thread; a ThreadAbortException raised while
                // they run is caught here.
                OnFinished();
            }
            catch (ThreadAbortException)
            {
            }
        }

        protected virtual void OnStart()
        {
            if (Started != null)
            {
                Started(this, new EventArgs());
            }
        }

        protected virtual void OnFinished()
        {
            if (Finished != null)
            {
                Finished(this, new EventArgs());
            }
        }

        protected virtual void OnProgress(int percent)
        {
            if (Progress != null)
            {
                Progress(percent);
            }
        }

        protected virtual void OnAddLog(string text)
        {
            if (AddLog != null)
            {
                AddLog(text);
            }
        }

        public virtual void Abort()
        {
            OnAddLog("User aborted " + TaskName);
            IsAborting = true;
            // thread is null when Start was never called; Join returning false after 1000 ms means
            // the task is still running.
            if (thread != null && !thread.Join(1000))
            {
                thread.Abort();
            }
        }
    }
}
