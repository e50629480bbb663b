using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MemPro.Tests
{
	/// <summary>
	/// Starts MemPro in this process the way Program.Main does once its install check has passed:
	/// settings from the settings file (first-run defaults for a new one), cache slot, log,
	/// registrar, Registration library, engine, then the main window. Also drives the window's
	/// modal dialogs from a timer, so no test waits on one.
	/// </summary>
	static class MemProHarness
	{
		public const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly string m_Root = Path.Combine(Path.GetTempPath(), "mempro_tests_" + Process.GetCurrentProcess().Id);

		static MemProHarness()
		{
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => { try { Directory.Delete(m_Root, true); } catch (Exception) { } };
			// Mono's file dialogs start in the folder they were last left in (~/.mono/mwf_config), or
			// on the Desktop when that is gone, and refuse to save or open while that folder is missing.
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
		}

		public static string NewFolder()
		{
			string folder = Path.Combine(m_Root, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// folder stands for the user's folder: it holds the settings file and, through
		/// XDG_CONFIG_HOME, the registrar's data.
		/// </summary>
		public static MainForm Start(string folder, Action<Settings> configure = null)
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
			string settings_filename = Path.Combine(folder, "MemPro.settings");
			bool settings_created = !File.Exists(settings_filename);
			Settings settings = new Settings(settings_filename);
			settings.Read();
			settings.Launches++;
			if (settings_created)
			{
				settings.SetRegisterUsingElroTiaReg(true, false);
				settings.RegisterUsingGUID = true;
			}
			if (configure != null)
			{
				configure(settings);
			}
			string cache_dir = Path.Combine(settings.CacheDir, "1\\");
			Directory.CreateDirectory(cache_dir);
			BRIVOBEXCoreCLR.Log.OpenFile(Path.Combine(cache_dir, "MemPro.log"), 1024 * 1024);
			CallStatic(typeof(Program), "SetupRegistrar", settings.RegisterUsingGUID);
			Registration.Demo.DemoLength = 30;
			Registration.Registration.Initialise(Program.Manufacturer, Program.ProductName, Program.WebsiteAddr, "mempro_machine_id", "mempro_registration",
				"https://www.examplevendor.example/mempro/Purchase.htm", new string[] { "Basic", "Professional" }, Registration.StoreMode.Registry);
			MemProCLR.MemPro.SetUserLocalFolder(cache_dir);
			MemProCLR.MemPro.Create();
			settings.AllocsPath = Path.Combine(cache_dir, "MemPro.mempro_dump");
			MemProCLR.MemPro.SetAllocsFilename(settings.AllocsPath);
			MainForm form = new MainForm(null, settings, cache_dir);
			form.Show();
			Pump(200);
			return form;
		}

		/// <summary>
		/// Closes the window as the user would, with no session left to save.
		/// </summary>
		public static void Close(MainForm form)
		{
			Set(form, "m_SessionStarted", false);
			Set(form, "m_Connected", false);
			MemProCLR.MemPro.Disconnect();
			form.Close();
			form.Dispose();
			Pump(50);
		}

		public static void Pump(int ms)
		{
			Stopwatch watch = Stopwatch.StartNew();
			do
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			while (watch.ElapsedMilliseconds < ms);
		}

		public static bool WaitFor(Func<bool> condition, int timeout_ms = 15000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > timeout_ms)
				{
					return false;
				}
				Pump(20);
			}
			return true;
		}

		public static object Call(object target, string method, params object[] args)
		{
			return Invoke(target.GetType(), target, method, args);
		}

		public static object CallStatic(Type type, string method, params object[] args)
		{
			return Invoke(type, null, method, args);
		}

		static object Invoke(Type type, object target, string method, object[] args)
		{
			MethodInfo info = type.GetMethods(Any).First(m => m.Name == method && m.GetParameters().Length == args.Length
				&& m.GetParameters().Select(p => p.ParameterType).SequenceEqual(args.Select(a => a.GetType()), new AssignableComparer()));
			try
			{
				return info.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		class AssignableComparer : IEqualityComparer<Type>
		{
			public bool Equals(Type parameter, Type argument) { return parameter.IsAssignableFrom(argument); }
			public int GetHashCode(Type type) { return 0; }
		}

		public static T Get<T>(object target, string field)
		{
			return (T)target.GetType().GetField(field, Any).GetValue(target);
		}

		public static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, Any).SetValue(target, value);
		}

		public static IEnumerable<T> All<T>(Control parent) where T : Control
		{
			foreach (Control control in parent.Controls)
			{
				if (control is T)
				{
					yield return (T)control;
				}
				foreach (T child in All<T>(control))
				{
					yield return child;
				}
			}
		}

		public static string[] Tabs(MainForm form)
		{
			return All<TabControl>(form).First().TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
		}

		/// <summary>
		/// Runs action; each window it opens that is not the main window is handed to on_dialog (a
		/// message box as its caption and text) and closed unless on_dialog closed it. Returns what
		/// was seen, one entry per window: its type name and text.
		/// </summary>
		public static List<string> Dialogs(Action action, Action<Form> on_dialog = null)
		{
			List<string> seen = new List<string>();
			HashSet<Form> handled = new HashSet<Form>();
			Exception failure = null;
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (sender, e) =>
			{
				// The busy and progress windows close themselves when their task ends.
				foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && !handled.Contains(f)
					&& !(f is Registration.BusyForm) && !(f is MemPro.ProgressBar)).ToList())
				{
					handled.Add(dialog);
					string text = dialog.Text;
					FieldInfo message = dialog.GetType().GetField("msgbox_text", Any);
					if (message != null)
					{
						text += ": " + message.GetValue(dialog);
					}
					seen.Add(dialog.GetType().Name + ": " + text);
					// Mono does not fire a timer again while its tick runs, so a box that on_dialog
					// opens in turn would wait for ever: the dialog is answered after the tick.
					dialog.BeginInvoke((Action)(() =>
					{
						try
						{
							if (on_dialog != null)
							{
								on_dialog(dialog);
							}
						}
						catch (Exception exception)
						{
							failure = failure ?? exception;
						}
						if (!dialog.IsDisposed && dialog.Visible)
						{
							dialog.Close();
						}
					}));
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Dispose();
			}
			if (failure != null)
			{
				throw failure;
			}
			return seen;
		}

		/// <summary>
		/// Presses a dialog's button by its text.
		/// </summary>
		public static void Press(Form dialog, string text)
		{
			All<Button>(dialog).First(b => b.Text == text).PerformClick();
		}

		/// <summary>
		/// The profiled program's stand-in playing script (a sample's name or the script's lines) on
		/// a free loopback port, which it returns.
		/// </summary>
		public static int StartClient(string script)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples", script);
			if (!File.Exists(path))
			{
				path = Path.Combine(NewFolder(), "script.txt");
				File.WriteAllText(path, script);
			}
			MemProClient.Client client = new MemProClient.Client(path, 0);
			new System.Threading.Thread(client.Run) { IsBackground = true }.Start();
			return client.Port;
		}

		/// <summary>
		/// Connects the window to the stand-in playing script, with the Connect button.
		/// </summary>
		public static List<string> Connect(MainForm form, string script)
		{
			form.Settings.ConnectPort = StartClient(script).ToString();
			List<string> seen = Dialogs(() => Get<MemProButton>(form, "m_ConnectButton").PerformPress());
			Assert.True(Get<bool>(form, "m_Connected"), string.Join("\n", seen));
			return seen;
		}

		public static SnapshotListView SnapshotList(MainForm form)
		{
			return Get<SnapshotListView>(form, "m_SnapshotListView");
		}

		public static Process RunMemPro(string folder, string args)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MemPro.exe") + "\" " + args);
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			info.EnvironmentVariables["XDG_CONFIG_HOME"] = folder;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(info);
		}
	}
}
