using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace WeldaVia
{
    /// <summary>
    /// ITaskObject を1本のワーカースレッドで順に実行し、結果をウインドウのスレッドに通知する
    /// </summary>
    class TaskRunner
    {
        private Control m_owner;
        private readonly object m_lock = new object();
        private Queue<ITaskObject> m_queue = new Queue<ITaskObject>();
        private Thread m_thread;
        private bool m_running;
        private bool m_busy;

        /// <summary>タスク終了の通知（ウインドウのスレッド）</summary>
        public event EventHandler<ProcessCallbackEventArgs> TaskCompleted;
        /// <summary>0以外の結果の通知（ウインドウのスレッド）</summary>
        public event EventHandler<ErrorArgs> TaskError;

        public TaskRunner(Control owner)
        {
            m_owner = owner;
        }

        public void Start()
        {
            m_running = true;
            m_thread = new Thread(Run);
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        public void Stop()
        {
            lock (m_lock)
            {
                m_running = false;
                m_queue.Clear();
                Monitor.PulseAll(m_lock);
            }
        }

        public void Add(ITaskObject task)
        {
            lock (m_lock)
            {
                m_queue.Enqueue(task);
                Monitor.PulseAll(m_lock);
            }
        }

        /// <summary>まだ始まっていない指定の種類のタスクを取り除く</summary>
        public void Cancel(EnumTaskType taskType)
        {
            lock (m_lock)
            {
                Queue<ITaskObject> keep = new Queue<ITaskObject>();
                foreach (ITaskObject task in m_queue)
                {
                    if (task.TaskType != taskType) keep.Enqueue(task);
                }
                m_queue = keep;
            }
        }

        /// <summary>実行中のタスクも待ちのタスクもない</summary>
        public bool IsIdle
        {
            get
            {
                lock (m_lock)
                {
                    return !m_busy && m_queue.Count == 0;
                }
            }
        }

        private void Run()
        {
            while (true)
            {
                ITaskObject task;
                lock (m_lock)
                {
                    while (m_running && m_queue.Count == 0)
                    {
                        Monitor.Wait(m_lock);
                    }
                    if (!m_running) return;
                    task = m_queue.Dequeue();
                    m_busy = true;
                }
                uint result = task.Execute();
                ProcessCallbackEventArgs args = task.Args;
                if (m_owner.IsHandleCreated)
                {
                    m_owner.BeginInvoke(new MethodInvoker(delegate
                    {
                        if (TaskCompleted != null) TaskCompleted(this, args);
                        // カードの状態はステータス行が示すので、接続確認の結果はエラー表示しない
                        if (result != ErrorCode.kErr_None && task.TaskType != EnumTaskType.kEnumTaskType_DeviceCheck && TaskError != null)
                        {
                            TaskError(this, new ErrorArgs(result));
                        }
                    }));
                }
                Thread.Sleep(task.SleepTime());
                lock (m_lock)
                {
                    m_busy = false;
                }
            }
        }
    }
}
