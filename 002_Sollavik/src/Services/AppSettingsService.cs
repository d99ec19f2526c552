/*
 * Keeps the program settings in settings.json under the Data folder of TemplateService.DataDir.
 * The constructor reads the file once, and Save writes the whole Settings object back as indented
 * JSON, creating the folder first. Settings is assigned only in the constructor and is never null
 * afterwards.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Sollavik.Models;

namespace Sollavik.Services
{
    /// <summary>Настройки программы: JSON-файл в папке данных.</summary>
    public class AppSettingsService
    {
        private static readonly string FilePath = Path.Combine(TemplateService.DataDir, "Data", "settings.json");

        public AppSettings Settings { get; }

        public AppSettingsService()
        {
            // A missing or damaged file gives the defaults, so the window always starts.
            try
            {
                if (File.Exists(FilePath))
                    Settings = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(FilePath));
            }
            catch (Exception ex)
            {
                Logger.Log("{0}: {1}", FilePath, ex.Message);
            }
            // This also covers a file whose JSON is the literal null, for which DeserializeObject
            // returns null without an exception, so no log line is written.
            Settings ??= new AppSettings();
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Settings, Formatting.Indented));
        }
    }
}
