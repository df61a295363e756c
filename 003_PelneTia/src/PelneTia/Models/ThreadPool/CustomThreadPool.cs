using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PelneTia.Models.ThreadPool
{
    /// <summary>
    /// The pool that renders frame previews in the background. A few STA worker threads (the
    /// renders build WPF visuals) take the queued tasks in order. Every queued callback is called
    /// exactly once: after its work has run (Completed or Failed), or with a Cancelled status when
    /// the task is dropped by ClearPool or queued after Stop. Callbacks run on a worker thread, or
    /// on the thread that calls ClearPool for the dropped tasks.
    /// </summary>
    public class CustomThreadPool
    {
        public enum TaskState
        {
            Waiting,
            Running,
            Completed,
            Cancelled,
            Failed
        }

        /// <summary>
        /// The state of one queued task, handed to its work and to its callback.
        /// </summary>
        public class TaskStatus
        {
            public TaskState State { get; internal set; }

            /// <summary>The exception the work threw, when State is Failed.</summary>
            public Exception Error { get; internal set; }
        }

        private class PoolTask
        {
            public Action<TaskStatus> Work;
            public Action<TaskStatus> Callback;
            public TaskStatus Status = new TaskStatus();
        }

        private static readonly object instanceLock = new object();
        private static CustomThreadPool instance;

        private readonly object sync = new object();
        private readonly Queue<PoolTask> tasks = new Queue<PoolTask>();
        private readonly List<Thread> workers = new List<Thread>();
        private int runningCount;
        private bool stopped;

        public static CustomThreadPool Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                        instance = new CustomThreadPool();
                    return instance;
                }
            }
        }

        public Project.RenderPreviewComplete RenderPreviewCompleteDelegate { get; set; }

        public Project.RenderPreviewProgress RenderPreviewProgressDelegate { get; set; }

        private CustomThreadPool()
        {
            int workerCount = Math.Max(1, Math.Min(4, Environment.ProcessorCount - 1));
            for (int i = 0; i < workerCount; i++)
            {
                Thread worker = new Thread(WorkerLoop);
                worker.IsBackground = true;
                worker.Name = "CustomThreadPool " + i;
                worker.SetApartmentState(ApartmentState.STA);
                workers.Add(worker);
                worker.Start();
            }
        }

        /// <summary>
        /// Queues work for a worker thread; callback is called with the task's status when the work
        /// has ended or the task has been dropped.
        /// </summary>
        public void QueueTask(Action<TaskStatus> work, Action<TaskStatus> callback)
        {
            PoolTask task = new PoolTask { Work = work, Callback = callback };
            bool started;
            lock (sync)
            {
                if (!stopped)
                {
                    started = tasks.Count == 0 && runningCount == 0;
                    tasks.Enqueue(task);
                    Monitor.Pulse(sync);
                }
                else
                {
                    started = false;
                    task.Status.State = TaskState.Cancelled;
                }
            }
            if (task.Status.State == TaskState.Cancelled)
            {
                RunCallback(task);
                return;
            }
            if (started)
                RaiseProgress();
        }

        /// <summary>
        /// Drops every task that has not started yet and calls its callback with a Cancelled
        /// status. Tasks already running finish and call back as usual.
        /// </summary>
        public void ClearPool()
        {
            List<PoolTask> dropped;
            bool idle;
            lock (sync)
            {
                dropped = new List<PoolTask>(tasks);
                tasks.Clear();
                idle = runningCount == 0;
            }
            foreach (PoolTask task in dropped)
            {
                task.Status.State = TaskState.Cancelled;
                RunCallback(task);
            }
            if (dropped.Count > 0 && idle)
                RaiseComplete();
        }

        /// <summary>
        /// Ends the worker threads once their current task is done. Tasks still queued stay
        /// queued until ClearPool calls them back; tasks queued later are called back at once as
        /// cancelled.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                stopped = true;
                Monitor.PulseAll(sync);
            }
        }

        private void WorkerLoop()
        {
            while (true)
            {
                PoolTask task;
                lock (sync)
                {
                    while (tasks.Count == 0 && !stopped)
                        Monitor.Wait(sync);
                    if (stopped)
                        return;
                    task = tasks.Dequeue();
                    runningCount++;
                }

                task.Status.State = TaskState.Running;
                try
                {
                    task.Work(task.Status);
                    task.Status.State = TaskState.Completed;
                }
                catch (Exception ex)
                {
                    task.Status.Error = ex;
                    task.Status.State = TaskState.Failed;
                }
                RunCallback(task);

                bool drained;
                lock (sync)
                {
                    runningCount--;
                    drained = runningCount == 0 && tasks.Count == 0;
                }
                if (drained)
                    RaiseComplete();
            }
        }

        private static void RunCallback(PoolTask task)
        {
            if (task.Callback == null)
                return;
            try
            {
                task.Callback(task.Status);
            }
            catch (Exception ex)
            {
                // A failing callback must not end the worker thread that runs the other tasks.
                Debug.WriteLine("CustomThreadPool callback: " + ex);
            }
        }

        private void RaiseProgress()
        {
            Project.RenderPreviewProgress progress = RenderPreviewProgressDelegate;
            if (progress != null)
                progress();
        }

        private void RaiseComplete()
        {
            Project.RenderPreviewComplete complete = RenderPreviewCompleteDelegate;
            if (complete != null)
                complete();
        }
    }
}
