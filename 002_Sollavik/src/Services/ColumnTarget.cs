using System;
using System.Collections.Generic;
using Sollavik.Models;

namespace Sollavik.Services
{
    /// <summary>Колонка строки этикетки, в которую читается колонка файла данных.</summary>
    public sealed class ColumnTarget
    {
        public ColumnTarget(string key, string title, Action<LabelRow, string> set, string[] synonyms)
        {
            Key = key;
            Title = title;
            Set = set;
            Synonyms = synonyms;
        }

        /// <summary>Ключ в сопоставлении «Колонки» (ключ → имя колонки в файле).</summary>
        public string Key { get; }
        /// <summary>Название для диалога «Колонки».</summary>
        public string Title { get; }
        public Action<LabelRow, string> Set { get; }
        /// <summary>Заголовки файла, узнаваемые без сопоставления.</summary>
        public IEnumerable<string> Synonyms { get; }
    }
}
