using System;
using System.Threading;

namespace BRIVOBEXCoreCLR
{
    public delegate object ThreadJobMain(object arg, ThreadJobContext context);

    public delegate void JobCancelledHandler();

    /// <summary>
    /// Handed to a job's main function, so it can hear that its job is being cancelled.
    /// </summary>
    public class ThreadJobContext
    {
        public event JobCancelledHandler JobCancelled;

        internal void Cancel()
        {
            JobCancelledHandler handler = JobCancelled;
            if (handler != null)
            {
                handler();
            }
        }
    }

    /// <summary>
    /// Runs one function on a background thread. Finished turns true once it has returned or
    /// thrown, and Result then holds what it returned.
    /// </summary>
    public class ThreadJob
    {
        private ThreadJobMain m_Main;
        private object m_Arg;
        private ThreadJobContext m_Context = new ThreadJobContext();
        private Thread m_Thread;
        private volatile bool m_Finished;
        private object m_Result;

        public ThreadJob(ThreadJobMain main)
            : this(main, null)
        {
        }

        public ThreadJob(ThreadJobMain main, object arg)
        {
            m_Main = main;
            m_Arg = arg;
        }

        public void Run()
        {
            m_Thread = new Thread(ThreadMain);
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        private void ThreadMain()
        {
            try
            {
                m_Result = m_Main(m_Arg, m_Context);
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception e)
            {
                Log.WriteLine("ThreadJob exception: " + e.Message);
                Log.WriteLine(e.StackTrace);
            }
            finally
            {
                m_Finished = true;
            }
        }

        /// <summary>
        /// Tells the job it is cancelled, then stops its thread.
        /// </summary>
        public void Abort()
        {
            m_Context.Cancel();
            if (m_Thread != null && m_Thread.IsAlive)
            {
                m_Thread.Abort();
            }
        }

        public bool Finished
        {
            get { return m_Finished; }
        }

        public object Result
        {
            get { return m_Result; }
        }
    }
}
