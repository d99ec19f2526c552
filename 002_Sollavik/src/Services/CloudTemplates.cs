using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Sollavik.Models;

namespace Sollavik.Services
{
    /// <summary>
    /// Облачные шаблоны: их копии в папке данных (только для чтения) и обновление этих копий из
    /// облачного сервиса шаблонов.
    /// </summary>
    public class CloudTemplates
    {
        private static readonly string Folder = Path.Combine(TemplateService.DataDir, "Cloud");

        /// <summary>Облачные шаблоны узнаются по приставке имени.</summary>
        public static bool IsCloud(string name) => name != null && name.StartsWith(Strings.CloudPrefix, StringComparison.Ordinal);

        private static string FileOf(string name) =>
            Path.Combine(Folder, PrintSets.Sanitize(name.Substring(Strings.CloudPrefix.Length)) + ".json");

        public IEnumerable<string> Names() => Directory.Exists(Folder)
            ? Directory.GetFiles(Folder, "*.json").Select(f => Strings.CloudPrefix + Path.GetFileNameWithoutExtension(f))
                .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList()
            : new List<string>();

        /// <summary>Файл копии облачного шаблона или null, если её нет.</summary>
        public string Find(string name) => IsCloud(name) && File.Exists(FileOf(name)) ? FileOf(name) : null;

        public TemplateSettings LoadByName(string name)
        {
            string path = Find(name);
            return path == null ? null : TemplateService.Read(path);
        }

        /// <summary>Ревизия сохранённой копии; 0 — копии нет.</summary>
        public int Revision(string name) => LoadByName(name)?.PresetRevision ?? 0;

        /// <summary>
        /// Спрашивает у сервиса (адрес из настроек) список шаблонов, отправляя телеметрию
        /// установки, и сохраняет те, чья ревизия новее сохранённой. Ошибка сети или ответа
        /// возвращается в Error, а не бросается.
        /// </summary>
        public CloudRefresh Refresh(string address, object telemetry)
        {
            var result = new CloudRefresh();
            try
            {
                using (var web = new WebClient { Encoding = Encoding.UTF8 })
                {
                    web.Headers[HttpRequestHeader.ContentType] = "application/json";
                    string answer = web.UploadString(address, JsonConvert.SerializeObject(telemetry));
                    foreach (Entry entry in JsonConvert.DeserializeObject<List<Entry>>(answer) ?? new List<Entry>())
                    {
                        string file = PrintSets.Sanitize(entry.Name);
                        string name = Strings.CloudPrefix + file;
                        if (file.Length == 0 || entry.Revision <= Revision(name)) continue;
                        string package = Path.GetTempFileName();
                        try
                        {
                            web.DownloadFile(new Uri(new Uri(address), entry.Url), package);
                            TemplateSettings template = TemplatePackage.Import(package, TemplateService.ImagesDir, "cloud_" + file + "_", out _);
                            template.Name = name;
                            template.PresetRevision = entry.Revision;
                            TemplateService.Write(FileOf(name), template);
                            result.Updated.Add(name);
                        }
                        finally
                        {
                            File.Delete(package);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
            }
            return result;
        }

        /// <summary>Строка списка сервиса: имя шаблона, его ревизия и адрес пакета (.etpk).</summary>
        private sealed class Entry
        {
            public string Name { get; set; }
            public int Revision { get; set; }
            public string Url { get; set; }
        }
    }

    /// <summary>Итог обновления облачных шаблонов.</summary>
    public class CloudRefresh
    {
        /// <summary>Обновлённые шаблоны (полные имена).</summary>
        public List<string> Updated { get; } = new List<string>();

        /// <summary>Почему сервис не ответил как надо; null — ответил.</summary>
        public string Error { get; set; }
    }
}
