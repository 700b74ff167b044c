/*
 * Runs tasks one after another in the order added. The first task added while nothing runs starts
 * at once, unless a Starting handler cancels. Each later task starts from the previous task's
 * Finished event, so the chain continues on worker threads. When the queue drains, currentTask
 * becomes null and Finished is raised.
 */
using System;
using System.Collections.Generic;

namespace TaskQueueDemo
{
    public class TaskQueue
    {
        private Task currentTask;
        private Queue<Task> queue = new Queue<Task>();

        /// <summary>
        /// The handler may set param by reference; that value is what Start passes to PerformTask.
        /// </summary>
        public delegate void TaskStartingEeventHandler(Task task, ref object param);

        public event TaskStartingEeventHandler TaskStarting;
        public event EventHandler Finished;
        public event EventHandler<CancelEventArgs> Starting;

        public TaskQueue()
        {
        }

        public void AddTask(Task task)
        {
            if (task == null)
            {
                return;
            }

            lock (queue)
            {
                queue.Enqueue(task);
            }

            if (currentTask == null && queue.Count <= 1)
            {
                CancelEventArgs args = new CancelEventArgs();
                Starting?.Invoke(this, args);
                // A cancelled start leaves the task in the queue.
                if (!args.Cancel)
                {
                    ProcessNext();
                }
            }
        }

        private void task_Finished(object sender, EventArgs e)
        {
            // Starts the next task, or clears currentTask when none is left, before deciding
            // whether to raise Finished.
            ProcessNext();
            if (currentTask == null && Finished != null)
            {
                Finished(this, new EventArgs());
            }
        }

        protected void ProcessNext()
        {
            lock (queue)
            {
                if (queue.Count <= 0)
                {
                    currentTask = null;
                    return;
                }

                currentTask = queue.Dequeue();
                object param = null;
                TaskStarting?.Invoke(currentTask, ref param);
                // Subscribed before Start, because a short task may finish on its thread before
                // Start returns.
                currentTask.Finished += new EventHandler(task_Finished);
                currentTask.Start(param);
            }
        }

        public bool IsRunning
        {
            get
            {
                return currentTask != null;
            }
        }

        public void Abort()
        {
            try
            {
                // With no current task this throws, and the exception is ignored.
                currentTask.Abort();
            }
            catch (Exception)
            {
            }

            lock (queue)
            {
                queue.Clear();
            }
            // With the queue cleared, this sets currentTask to null and raises Finished.
            task_Finished(currentTask, new EventArgs());
        }

        public class CancelEventArgs : EventArgs
        {
            private bool cancel;

            public CancelEventArgs()
            {
                cancel = false;
            }

            public CancelEventArgs(bool cancel)
            {
                this.cancel = cancel;
            }

            public bool Cancel
            {
                get
                {
                    return cancel;
                }
                set
                {
                    cancel = value;
                }
            }
        }
    }
}
