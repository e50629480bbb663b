/*
 * Wraps a native history pointer and frees it through the engine when disposed, nulling the
 * pointer so that later Dispose calls do nothing.
 */
using System;

namespace MemProCLR
{
	public partial class History : IDisposable
	{
		private unsafe ElroTia.MemPro.History* mp_History;

		public unsafe History(ElroTia.MemPro.History* p_history)
		{
			this.mp_History = p_history;
		}

		private unsafe void ReleaseNativeHistory()
		{
			ElroTia.MemPro.History* history = this.mp_History;
			if (history != null)
			{
				Engine.DestroyHistory(history);
				Engine.delete(history, 48ul);
				this.mp_History = null;
			}
		}

		protected virtual void Dispose(bool p_disposing)
		{
			// Only explicit disposal frees the native history; Dispose(false) leaves it as it is.
			if (p_disposing)
			{
				this.ReleaseNativeHistory();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
