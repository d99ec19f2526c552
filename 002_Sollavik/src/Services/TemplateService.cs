using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Sollavik.Models;

namespace Sollavik.Services
{
    /// <summary>Шаблоны этикеток и их картинки в папке данных программы.</summary>
    public class TemplateService
    {
        /// <summary>Папка данных программы: %ProgramData%\Sollavik.</summary>
        internal static readonly string DataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), LOC.FOLDER_APP);

        /// <summary>Картинки, добавленные в шаблоны.</summary>
        public static string ImagesDir => Path.Combine(DataDir, "Images");

        /// <summary>Снимки товаров по коду (из Сметалото); папка по умолчанию для полей-картинок.</summary>
        public static string GoodsImagesDir => Path.Combine(DataDir, "GoodsImages");

        /// <summary>Сохранённые шаблоны, по файлу на шаблон.</summary>
        private static string TemplatesDir => Path.Combine(DataDir, "Templates");

        /// <summary>Шаблон, открытый в редакторе: с ним программа стартует.</summary>
        private static string CurrentPath => Path.Combine(DataDir, "Data", "current.json");

        private static string FileOf(string name) => Path.Combine(TemplatesDir, PrintSets.Sanitize(name) + ".json");

        /// <summary>Сохранённые шаблоны: имя и файл.</summary>
        public IEnumerable<(string Name, string Path)> List() => Directory.Exists(TemplatesDir)
            ? Directory.GetFiles(TemplatesDir, "*.json").Select(f => (Path.GetFileNameWithoutExtension(f), f))
                .OrderBy(e => e.Item1, StringComparer.CurrentCultureIgnoreCase).ToList()
            : new List<(string, string)>();

        public bool Exists(string name) => PrintSets.Sanitize(name).Length > 0 && File.Exists(FileOf(name));

        /// <summary>Шаблон или null, если его нет или файл не читается.</summary>
        public TemplateSettings LoadByName(string name) => Exists(name) ? Read(FileOf(name)) : null;

        public void Save(TemplateSettings template, string name) => Write(FileOf(name), template);

        public bool Delete(string name)
        {
            if (!Exists(name)) return false;
            try
            {
                File.Delete(FileOf(name));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("{0}: {1}", FileOf(name), ex.Message);
                return false;
            }
        }

        public TemplateSettings LoadCurrent() => File.Exists(CurrentPath) ? Read(CurrentPath) : null;

        public void SaveCurrent(TemplateSettings template) => Write(CurrentPath, template);

        /// <summary>
        /// Копирует картинку в ImagesDir и возвращает путь копии. Та же картинка берётся повторно;
        /// другая с тем же именем файла получает номер и ничего не затирает.
        /// </summary>
        public string ImportImage(string path)
        {
            Directory.CreateDirectory(ImagesDir);
            string name = Path.GetFileNameWithoutExtension(path), ext = Path.GetExtension(path);
            string dest = Path.Combine(ImagesDir, name + ext);
            byte[] bytes = File.ReadAllBytes(path);
            for (int n = 2; File.Exists(dest) && !File.ReadAllBytes(dest).SequenceEqual(bytes); n++)
                dest = Path.Combine(ImagesDir, name + "_" + n + ext);
            if (!File.Exists(dest)) File.Copy(path, dest);
            return dest;
        }

        internal static TemplateSettings Read(string path)
        {
            try
            {
                return JsonConvert.DeserializeObject<TemplateSettings>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                // A damaged file reads as a missing template; the callers then say it can't be loaded.
                Logger.Log("{0}: {1}", path, ex.Message);
                return null;
            }
        }

        internal static void Write(string path, TemplateSettings template)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(template, Formatting.Indented));
        }
    }
}
