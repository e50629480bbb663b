/*
 * Downloads an installer into the temp folder on a worker thread while a modal progress dialog
 * blocks the caller, then launches it and closes the main form. InstallUpdate stores its arguments
 * in fields before Download starts the thread that reads them. Cancelling the dialog sets a flag
 * that the progress callback passes back to the registrar's download.
 */
using System.Windows.Forms;

using ElroTia.AlraDex;

namespace ElroTia.ElroTiaReg
{	
    public class UpdateInstaller
    {
		private const string m_TempInstallerName = "elrotia_temp_installer.exe";

		private System.Windows.Forms.Form m_MainForm;
		private ElroTia.AlraDex.Registrar m_Registrar;
		private string m_DownloadFileAddress;
		private string m_Error;
		private ProgressBar m_ProgressBar = new ProgressBar();
		private System.Threading.Thread m_DownloadThread;
		private bool m_DownloadResult;
		/// <summary>
		/// Written on the UI thread by OnCancelled and read on the download thread, hence volatile.
		/// </summary>
		private volatile bool m_Cancelled;
		private string m_TempInstallerFilename;

		public bool InstallUpdate(Form main_form,
								  ElroTia.AlraDex.Registrar registrar,
								  string download_file_address,
								  ref string error)
		{
			m_MainForm = main_form;
			m_Registrar = registrar;
			m_DownloadFileAddress = download_file_address;

			if(!Download())
			{
				error = m_Error;
				return false;
			}

			return StartInstaller();
		}

		private bool Download()
		{
			m_DownloadThread = new System.Threading.Thread(StartDownload);
			m_DownloadThread.Start();

			m_ProgressBar.ProgressBarCancelled += new ProgressBarCancelledHandler(OnCancelled);
			// Blocks until the dialog closes; the worker sets m_DownloadResult before it calls
			// ThreadSafeClose.
			m_ProgressBar.ShowDialog(m_MainForm);

			return m_DownloadResult;
		}

		private void OnCancelled()
		{
			if(!m_DownloadResult)
				m_Cancelled = true;
		}

		private void StartDownload()
		{
			m_TempInstallerFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), m_TempInstallerName);
			m_DownloadResult = m_Registrar.DownloadFile(m_DownloadFileAddress, m_TempInstallerFilename, new ElroTia.AlraDex.DownloadFileProgressDelegate(DownloadProgressUpdate), ref m_Error);

			m_ProgressBar.SetPercent(100);
			m_ProgressBar.ThreadSafeClose();
		}

		private void DownloadProgressUpdate(float percent_complete, ref bool cancel)
		{
			// The fraction is truncated, so 99.7 percent shows as 99.
			m_ProgressBar.SetPercent((int)percent_complete);
			cancel = m_Cancelled;
		}

		private bool StartInstaller()
		{
			using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(m_TempInstallerFilename, " -q -launch"))
			{
				process.WaitForInputIdle(1000);

				m_MainForm.Close();

				// An installer still running after the one-second wait counts as success; one that
				// has already exited succeeds only with exit code 0.
				return process.HasExited ? process.ExitCode == 0 : true;
			}
		}
	}
}
