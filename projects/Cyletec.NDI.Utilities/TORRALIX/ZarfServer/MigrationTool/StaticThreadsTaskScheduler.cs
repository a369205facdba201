/*
 * Runs tasks on a fixed set of background threads started in the constructor. QueueTask enqueues a
 * task and wakes all workers. Each worker dequeues one task, runs it, and sleeps on consumerLock
 * only once the queue is empty. consumerLock is never taken while tasksLock is held, which keeps
 * lock order consistent.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.TORRALIX.ZarfServer.MigrationTool
{
    public class StaticThreadsTaskScheduler : TaskScheduler
    {
        Queue<Task> tasks;
        object tasksLock;

        List<Thread> threads;

        object consumerLock;

        public StaticThreadsTaskScheduler(int numberOfThreads)
        {
            this.tasks = new Queue<Task>();
            this.tasksLock = new object();

            this.consumerLock = new object();

            this.threads = new List<Thread>();

            for (int i = 0; i < numberOfThreads; i++)
            {
                Thread t = new Thread(ThreadRunner);
                // Background threads do not keep the process alive; with zero threads, queued
                // tasks run only when inlined.
                t.IsBackground = true;
                t.Start();
            }
        }

        void ThreadRunner()
        {
            while (true)
            {
                Task t = null;

                lock (this.tasksLock)
                {
                    if (this.tasks.Count > 0)
                    {
                        var count = this.tasks.Count;

                        var rem = count % 50;

                        t = this.tasks.Dequeue();
                    }
                }

                // Execute the task we pulled out of the queue
                if (t != null) TryExecuteTask(t);

                // The queue is checked while consumerLock is held, so QueueTask cannot enqueue and
                // pulse between the check and Wait. Wait releases the lock atomically, so no
                // wake-up is lost.
                lock (this.consumerLock)
                {
                    lock (this.tasksLock)
                    {
                        if (this.tasks.Count > 0)
                        {
                            continue;
                        }
                    }

                    Monitor.Wait(this.consumerLock);
                }
            }
        }

        protected override void QueueTask(Task task)
        {
            lock (this.consumerLock)
            {
                lock (this.tasksLock)
                {
                    this.tasks.Enqueue(task);
                }

                Monitor.PulseAll(this.consumerLock);
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (this.tasksLock)
            {
                return this.tasks.ToArray();
            }
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Inlining is always attempted; TryExecuteTask returns false if a worker has already
            // run the task.
            return base.TryExecuteTask(task);
        }
    }
}
