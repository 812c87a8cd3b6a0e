/*
 * Limits how many tasks are held at once, using a fixed array of task slots and a counter of slots
 * in use. RunTask reserves a slot under a lock and returns a new task that has not been started,
 * or null when the limit is reached. When a task completes, a continuation lowers the counter and
 * reports the ThreadCount change. WaitAll awaits the tasks in the slots one after another.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Shared;

namespace FolderExplorer
{
    /// <summary>
    /// スレッドプール処理（タスク実行）クラス
    /// </summary>
    public class ThreadPool : BindableObject
    {
        private object lockObject = new object();
        private int threadcount;
        private int maxthreadcount;

        public int MaxThreadCount
        {
            get { return (maxthreadcount); }
            set
            {
                // Setting the maximum replaces the slot array with empty slots, so references to
                // any earlier tasks are dropped.
                maxthreadcount = value;
                tasks = new Task[value];
            }
        }
        public int ThreadCount { get { return (threadcount); } }

        public Task[] tasks { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="threadcount">スレッドプール数</param>
        public ThreadPool(int threadcount)
        {
            this.MaxThreadCount = threadcount;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Task RunTask(Action action)
        {
            lock (lockObject)
            {
                // The counter is raised first and lowered again if that goes over the limit. For
                // example, with a maximum of 4 and 4 in use, the count becomes 5, drops back to 4,
                // and null is returned.
                var count = System.Threading.Interlocked.Increment(ref threadcount);
                int i = 0;
                if (count > this.MaxThreadCount)
                {
                    System.Threading.Interlocked.Decrement(ref threadcount);
                    return null;
                }
                for (i = 0; i < this.MaxThreadCount; i++)
                {
                    // A slot can be reused when it is empty or when its task has completed.
                    if ((tasks[i] == null) || (tasks[i].IsCompleted == true))
                    {
                        // The task is created but not started, so it runs only after the caller
                        // starts it. Its count stays held until it completes.
                        tasks[i] = new Task(action);
                        // When the task finishes, this continuation releases the count and
                        // notifies bindings that ThreadCount has changed.
                        tasks[i].GetAwaiter().OnCompleted(
                            () =>
                            {
                                Interlocked.Decrement(ref threadcount);
                                RaisePropertyChanged(nameof(ThreadCount));
                            }
                            );
                        return (tasks[i]);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// 全てのタスクが完了するまで待機する
        /// </summary>
        public async Task WaitAll()
        {
            // Awaits each slot's task in array order, and a faulted task's exception is thrown
            // again from here. ConfigureAwait(false) lets the loop continue without returning to
            // the caller's synchronization context.
            if (tasks != null)
            {
                foreach (Task item in tasks)
                {
                    if (item != null)
                    {
                        await item.ConfigureAwait(false);
                    }
                }
            }
        }
    }
}
