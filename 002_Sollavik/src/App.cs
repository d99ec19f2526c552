using Sollavik.Services;
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace Sollavik
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sollavik");
			// The folders must exist before the first Log call, because appending fails on a
			// missing directory and Logger silently discards that failure.
			Directory.CreateDirectory(path);
			Directory.CreateDirectory(Path.Combine(path, "CSV"));
			Directory.CreateDirectory(Path.Combine(path, "Data"));
			Logger.Log("=== Sollavik startup ===");
			Logger.Log("OS: {0}", Environment.OSVersion);
			Logger.Log("CLR: {0}", Environment.Version);
			StartupArgs.Parse(e.Args);
			// Covers non-UI threads and only logs, since the process still terminates.
			AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs eventArgs)
			{
				Logger.Log("Unhandled: {0}", eventArgs.ExceptionObject);
			};
			DispatcherUnhandledException += delegate(object sender, DispatcherUnhandledExceptionEventArgs dispatcherUnhandledExceptionEventArgs)
			{
				Logger.Log("Dispatcher: {0}", dispatcherUnhandledExceptionEventArgs.Exception);
				// Marking it handled keeps the application running instead of terminating.
				dispatcherUnhandledExceptionEventArgs.Handled = true;
				MessageBox.Show("Ett fel uppstod: " + dispatcherUnhandledExceptionEventArgs.Exception.Message, "Sollavik – Fel", MessageBoxButton.OK, MessageBoxImage.Hand);
			};
		}
	}
}
