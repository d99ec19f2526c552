using Sollavik.Services;
using Sollavik.Setup.Compat;
using System;
using System.IO;
using System.Linq;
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
			// Started elevated by the rights check below (--fix-data-access): grant the rights and exit
			// with the result.
			if (e.Args.Contains(DataAccess.FixArg))
				Environment.Exit(DataAccess.RunFixMode(e.Args));
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sollavik");
			// The folders must exist before the first Log call, because appending fails on a
			// missing directory and Logger silently discards that failure.
			Directory.CreateDirectory(path);
			Directory.CreateDirectory(Path.Combine(path, "CSV"));
			Directory.CreateDirectory(Path.Combine(path, "Data"));
			// All users must be able to write to the data folder; if they cannot, it is fixed through UAC.
			if (!DataAccess.UsersCanModify(path))
				DataAccess.RunElevatedFix(System.Reflection.Assembly.GetEntryAssembly().Location, new[] { path });
			Logger.Log("=== Sollavik startup ===");
			Logger.Log("OS: {0}", Environment.OSVersion);
			Logger.Log("CLR: {0}", Environment.Version);
			StartupArgs.Parse(e.Args);
			// Not blocking: without .NET 4.8 the check explains and offers the installer, then the program
			// goes on.
			NetFxCheck.EnsureOrExplain("Sollavik", false, AppDomain.CurrentDomain.BaseDirectory);
			// Covers non-UI threads and only logs, since the process still terminates.
			AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs eventArgs)
			{
				Logger.Log("Unhandled: {0}", eventArgs.ExceptionObject);
			};
			DispatcherUnhandledException += delegate(object sender, DispatcherUnhandledExceptionEventArgs eventArgs)
			{
				Logger.Log("Dispatcher: {0}", eventArgs.Exception);
				// Marking it handled keeps the application running instead of terminating.
				eventArgs.Handled = true;
				MessageBox.Show("Ett fel uppstod: " + eventArgs.Exception.Message, "Sollavik – Fel", MessageBoxButton.OK, MessageBoxImage.Hand);
			};
		}
	}
}
