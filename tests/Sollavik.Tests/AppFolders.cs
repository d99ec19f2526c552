using System;
using System.IO;

namespace Sollavik.Tests
{
    /// <summary>The data folder App.OnStartup creates before anything logs or stores.</summary>
    internal static class AppFolders
    {
        public static string Data
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sollavik");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
