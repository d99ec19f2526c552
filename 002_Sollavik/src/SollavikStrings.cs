/*
 * Maps fixed string keys to Russian display texts through one static dictionary. Callers name the
 * keys by public constants, while the Designer.Cond entries use bare literals. Get is the only
 * lookup: it returns the stored text for a known key and otherwise returns the key itself, so a
 * missing entry shows up as its key instead of throwing.
 */
using System.Collections.Generic;

namespace Sollavik
{
    /// <summary>Тексты интерфейса по ключу.</summary>
    public static class SollavikStrings
    {
        /// <summary>
        /// Each constant's value is its own name with dots in place of underscores, so a key echoed
        /// back for a missing entry still points to its constant.
        /// </summary>
        public const string App_Common_Standard = "App.Common.Standard";
        public const string Models_TextColors_Black = "Models.TextColors.Black";
        public const string Models_TextColors_Gray700 = "Models.TextColors.Gray700";
        public const string Models_TextColors_Crimson = "Models.TextColors.Crimson";
        public const string Models_TextColors_Amber = "Models.TextColors.Amber";
        public const string Models_TextColors_Green = "Models.TextColors.Green";
        public const string Models_TextColors_Blue = "Models.TextColors.Blue";

        // Static initializers run in textual order: the table comes before anything that reads it.
        private static readonly Dictionary<string, string> Table = new Dictionary<string, string>
        {
            [App_Common_Standard] = "Стандартный",
            [Models_TextColors_Black] = "Чёрный",
            [Models_TextColors_Gray700] = "Серый",
            [Models_TextColors_Crimson] = "Красный",
            [Models_TextColors_Amber] = "Янтарный",
            [Models_TextColors_Green] = "Зелёный",
            [Models_TextColors_Blue] = "Синий",
            ["Designer.Cond.PartHide"] = "скрыть",
            ["Designer.Cond.PartColor"] = "цвет: ",
            ["Designer.Cond.Bold"] = "жирный",
            ["Designer.Cond.NoBold"] = "не жирный",
            ["Designer.Cond.Italic"] = "курсив",
            ["Designer.Cond.Underline"] = "подчёркнутый",
            ["Designer.Cond.Uppercase"] = "заглавными",
            ["Designer.Cond.PartSize"] = "размер {0}",
            ["Designer.Cond.NoEffect"] = "без изменений",
            ["Designer.Cond.Separator"] = ", ",
        };

        /// <summary>Текст по ключу; неизвестный ключ возвращается как есть.</summary>
        public static string Get(string key)
        {
            // A null key skips TryGetValue, which would throw on null, and comes back as null. For
            // example, Get("Designer.Cond.Bold") yields жирный, while an unlisted "X.Y" yields
            // "X.Y".
            return key != null && Table.TryGetValue(key, out var text) ? text : key;
        }
    }
}
