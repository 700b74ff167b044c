/*
 * Process-wide registry of named TaskQueue instances, so work sent under one name runs in order
 * while different names run independently. Queues are created on first lookup, and names compare
 * case-insensitively, so "Pen" and "pen" share a queue. Abort stops running queues and empties the
 * table; it also runs from the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TaskQueueDemo
{
    public class TaskQueueTable
    {
        private static TaskQueueTable instance;
        private IDictionary<string, TaskQueue> schedulars;

        public static TaskQueueTable Instance
        {
            get
            {
                if (instance == null)
                {
                    // Two threads may each build an instance, but only the first to be stored is
                    // kept and returned.
                    Interlocked.CompareExchange(ref instance, new TaskQueueTable(), null);
                }
                return instance;
            }
        }

        public object this[string index]
        {
            get
            {
                // Goes through Instance rather than this, so any TaskQueueTable object indexes the
                // shared table.
                return Instance.GetTaskQueue(index);
            }
        }

        protected TaskQueueTable()
        {
            schedulars = new Dictionary<string, TaskQueue>(StringComparer.InvariantCultureIgnoreCase);
        }

        public TaskQueue GetTaskQueue(string name)
        {
            TaskQueue queue;
            lock (schedulars)
            {
                if (!schedulars.TryGetValue(name, out queue))
                {
                    queue = new TaskQueue();
                    schedulars.Add(name, queue);
                }
            }
            return queue;
        }

        ~TaskQueueTable()
        {
            Abort();
        }

        public void Abort()
        {
            lock (schedulars)
            {
                foreach (TaskQueue queue in schedulars.Values)
                {
                    // Idle queues are skipped here but still dropped by Clear.
                    if (queue.IsRunning)
                    {
                        queue.Abort();
                    }
                }
                schedulars.Clear();
            }
        }

        public void AbortTaskQueue(string name)
        {
            lock (schedulars)
            {
                TaskQueue queue;
                if (schedulars.TryGetValue(name, out queue))
                {
                    // Aborted even when idle, which raises that queue's Finished event.
                    queue.Abort();
                    schedulars.Remove(name);
                }
            }
        }

        public bool IsRunning
        {
            get
            {
                // Becomes true as soon as one queue has a current task.
                bool running = false;
                lock (schedulars)
                {
                    foreach (TaskQueue queue in schedulars.Values)
                    {
                        if (queue.IsRunning)
                        {
                            running = true;
                            break;
                        }
                    }
                }
                return running;
            }
        }
    }
}
