using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// Hands work from any thread to the UI thread of one window. QueueTask may be called from any
	/// thread; the window offers every message to ProcessMessage, which runs the queued tasks in
	/// order on the UI thread. A queued task also wakes the window, so it runs even when no other
	/// message comes.
	/// </summary>
	class ControlTaskDispatcher
	{
		private readonly Queue<Action> m_Tasks = new Queue<Action>();
		private Control m_Control;

		public void QueueTask(Action task)
		{
			lock (m_Tasks)
			{
				m_Tasks.Enqueue(task);
			}
			Control control = m_Control;
			if (control != null && control.IsHandleCreated && !control.IsDisposed)
			{
				try
				{
					control.BeginInvoke(new MethodInvoker(RunTasks));
				}
				catch (InvalidOperationException)
				{
					// The window is closing; nothing is left to run the task.
				}
			}
		}

		public void ProcessMessage(IntPtr hwnd, ref Message m)
		{
			if (m_Control == null)
			{
				m_Control = Control.FromHandle(hwnd);
			}
			RunTasks();
		}

		private void RunTasks()
		{
			while (true)
			{
				Action task;
				lock (m_Tasks)
				{
					if (m_Tasks.Count == 0)
					{
						return;
					}
					task = m_Tasks.Dequeue();
				}
				task();
			}
		}
	}
}
