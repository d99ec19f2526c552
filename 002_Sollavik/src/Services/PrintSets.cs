using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Sollavik.Models;

namespace Sollavik.Services
{
    /// <summary>Именованные наборы строк пакета, по файлу на набор в папке данных.</summary>
    public class PrintSets
    {
        private static readonly string Folder = Path.Combine(TemplateService.DataDir, "Data", "Sets");

        private static string FileOf(string name) => Path.Combine(Folder, Sanitize(name) + ".json");

        /// <summary>Имя, пригодное для имени файла; пустая строка, если ничего не осталось.</summary>
        public static string Sanitize(string name)
        {
            // The characters Windows refuses in a file name, whatever system this runs on.
            string kept = new string((name ?? "").Where(c => !char.IsControl(c) && "\\/:*?\"<>|".IndexOf(c) < 0).ToArray());
            // Windows drops trailing dots and spaces from a file name.
            return kept.Trim().TrimEnd('.', ' ');
        }

        /// <summary>
        /// Обновляет строки набора текущими данными таблицы (совпадение по названию товара);
        /// число экземпляров остаётся из набора. Возвращает, сколько строк нашлось в таблице.
        /// </summary>
        public static int Refresh(List<LabelRow> rows, List<LabelRow> table)
        {
            if (table == null) return 0;
            int matched = 0;
            for (int i = 0; i < rows.Count; i++)
            {
                string name = rows[i].Name?.Trim();
                if (string.IsNullOrEmpty(name)) continue;
                LabelRow current = table.FirstOrDefault(t => string.Equals(t.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase));
                if (current == null) continue;
                LabelRow fresh = current.Copy();
                fresh.Copies = rows[i].Copies;
                rows[i] = fresh;
                matched++;
            }
            return matched;
        }

        public IEnumerable<string> Names() => Directory.Exists(Folder)
            ? Directory.GetFiles(Folder, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList()
            : new List<string>();

        public bool Exists(string name) => Sanitize(name).Length > 0 && File.Exists(FileOf(name));

        public void Save(string name, List<LabelRow> rows)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FileOf(name), JsonConvert.SerializeObject(rows, Formatting.Indented));
        }

        /// <summary>Строки набора или null, если такого набора нет.</summary>
        public List<LabelRow> Load(string name) =>
            Exists(name) ? JsonConvert.DeserializeObject<List<LabelRow>>(File.ReadAllText(FileOf(name))) : null;

        public void Delete(string name)
        {
            if (Exists(name)) File.Delete(FileOf(name));
        }
    }
}
