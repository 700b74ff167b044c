/*
 * Checks TaskQueue and TaskQueueTable with small delegate tasks. Tasks run off the test thread, so
 * the tests wait on events or sleep before asserting. They cover run order, the parameter that
 * TaskStarting sets, cancelling through Starting, Abort, and named queues held in a table.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TaskQueueDemo;
using Xunit;

namespace VELROBEX.Tests
{
    public class TaskQueueTests
    {
        /// <summary>
        /// Wraps a delegate as a Task: the body runs with the parameter first, and the base
        /// PerformTask runs after it.
        /// </summary>
        internal class Step : Task
        {
            private readonly Action<object> body;

            public Step(Action<object> body)
            {
                this.body = body;
            }

            protected override void PerformTask(object param)
            {
                body(param);
                base.PerformTask(param);
            }
        }

        private class Table : TaskQueueTable
        {
        }

        [Fact]
        public void TasksRunInOrderWithTheStartParameterThenFinished()
        {
            TaskQueue queue = new TaskQueue();
            List<string> ran = new List<string>();
            ManualResetEvent finished = new ManualResetEvent(false);
            // The parameter is replaced by ref from the count of steps already run. When the third
            // step starts, two entries exist, so it gets p2.
            queue.TaskStarting += (Task task, ref object param) => param = "p" + ran.Count;
            queue.Finished += (s, e) => finished.Set();
            for (int i = 0; i < 3; i++)
            {
                // Copies i because the loop variable is shared, and without the copy every closure
                // would read 3.
                int n = i;
                queue.AddTask(new Step(p => { Thread.Sleep(50); lock (ran) ran.Add(n + ":" + p); }));
            }
            Assert.True(finished.WaitOne(5000));
            Assert.Equal(new[] { "0:p0", "1:p1", "2:p2" }, ran);
            Assert.False(queue.IsRunning);
        }

        [Fact]
        public void StartingCanCancel()
        {
            TaskQueue queue = new TaskQueue();
            bool ran = false;
            // A cancelled start leaves the task unrun and the queue idle, checked after a 200 ms
            // wait.
            queue.Starting += (s, e) => e.Cancel = true;
            queue.AddTask(new Step(p => ran = true));
            Thread.Sleep(200);
            Assert.False(ran);
            Assert.False(queue.IsRunning);
        }

        [Fact]
        public void AbortDropsTheQueuedTasksAndEndsIdle()
        {
            TaskQueue queue = new TaskQueue();
            ManualResetEvent release = new ManualResetEvent(false);
            bool firstWentOn = false, secondRan = false;
            int finished = 0;
            queue.Finished += (s, e) => finished++;
            queue.AddTask(new Step(p => { release.WaitOne(5000); firstWentOn = true; }));
            queue.AddTask(new Step(p => secondRan = true));
            // The first step blocks on release, so the queue is still running when Abort is
            // called.
            Assert.True(queue.IsRunning);
            queue.Abort();
            Assert.False(queue.IsRunning);
            // Finished has been raised exactly once by the time Abort returns.
            Assert.Equal(1, finished);
            release.Set();
            Thread.Sleep(200);
            // The task still running after a second was aborted.
            Assert.False(firstWentOn);
            Assert.False(secondRan);
        }

        [Fact]
        public void TableNamesIgnoreCaseAndAbortedQueuesAreReplaced()
        {
            Table table = new Table();
            TaskQueue queue = table.GetTaskQueue("PPT");
            Assert.Same(queue, table.GetTaskQueue("ppt"));
            ManualResetEvent release = new ManualResetEvent(false);
            queue.AddTask(new Step(p => release.WaitOne(5000)));
            Assert.True(table.IsRunning);

            // Aborting by name, in any case, stops that queue and drops it, so the next lookup
            // builds a new queue. Abort on the table does the same to the queue named other.
            table.AbortTaskQueue("Ppt");
            Assert.False(table.IsRunning);
            Assert.NotSame(queue, table.GetTaskQueue("ppt"));

            TaskQueue other = table.GetTaskQueue("other");
            table.Abort();
            Assert.NotSame(other, table.GetTaskQueue("other"));
            // Releases the blocked step so nothing waits out the full 5 s.
            release.Set();
        }
    }
}
