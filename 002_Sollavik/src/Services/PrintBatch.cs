using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sollavik.Models;

namespace Sollavik.Services
{
    /// <summary>Пакет на печать: строки, собранные из разных загрузок; хранится в папке данных.</summary>
    public class PrintBatch
    {
        private static readonly string FilePath = Path.Combine(TemplateService.DataDir, "Data", "batch.json");

        public List<LabelRow> Items { get; private set; } = new List<LabelRow>();

        /// <summary>Разных строк в пакете.</summary>
        public int Count => Items.Count;

        /// <summary>Этикеток всего: сумма экземпляров.</summary>
        public int Total => Items.Sum(r => r.Copies);

        public void Load()
        {
            Items = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<List<LabelRow>>(File.ReadAllText(FilePath)) ?? new List<LabelRow>()
                : new List<LabelRow>();
        }

        /// <summary>Добавляет строки, которых ещё нет в пакете; возвращает, сколько добавлено.</summary>
        public int Add(IEnumerable<LabelRow> rows)
        {
            int added = Merge(rows);
            if (added > 0) Save();
            return added;
        }

        public void Replace(IEnumerable<LabelRow> rows)
        {
            Items.Clear();
            Merge(rows);
            Save();
        }

        public void Remove(LabelRow row)
        {
            if (Items.Remove(row)) Save();
        }

        public void Clear()
        {
            Items.Clear();
            Save();
        }

        private int Merge(IEnumerable<LabelRow> rows)
        {
            var known = new HashSet<string>(Items.Select(Key));
            int added = 0;
            foreach (LabelRow r in rows)
            {
                // A row without copies prints nothing, so it is not added. The batch keeps its own
                // copy of each row: later edits to the table row (its Copies too) leave it alone.
                if (r.Copies <= 0 || !known.Add(Key(r))) continue;
                Items.Add(r.Copy());
                added++;
            }
            return added;
        }

        /// <summary>Одна и та же строка — то же содержимое; число экземпляров не в счёт.</summary>
        private static string Key(LabelRow r)
        {
            JObject o = JObject.FromObject(r);
            o.Remove(nameof(LabelRow.Copies));
            return o.ToString(Formatting.None);
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Items, Formatting.Indented));
        }
    }
}
