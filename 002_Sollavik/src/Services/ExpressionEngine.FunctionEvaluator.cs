/*
 * Implements the built-in functions of the expression language. Evaluate receives a function name,
 * already uppercased by the parser, and a list of argument Values that were all evaluated before
 * the call. It picks a case by that name and returns a new Value. Functions that work on one
 * number return empty text when their first argument does not read as a number. Text functions
 * treat a missing argument as empty text or zero, through the private list helpers at the end of
 * the class. An unknown name throws ExpressionException, which ExpressionEngine.Evaluate reports
 * as an error message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Value = Sollavik.Services.ExpressionEngine.Value;

namespace Sollavik.Services
{
    internal static class FunctionEvaluator
    {
        /// <summary>
        /// Each entry pairs a key with display syntax and a description. Every key here has a
        /// matching case in Evaluate, so adding a function means adding both.
        /// </summary>
        public static readonly (string Name, string Syntax, string Description)[] FunctionCatalog =
        {
            ("ROUND", "YUVARLA(sayı; [ondalık_sayısı])", "Sayıyı belirtilen ondalık basamağa yuvarlar"),
            ("FLOOR", "AŞAĞI(sayı)", "Sayıyı aşağı yuvarlar"),
            ("CEIL", "YUKARI(sayı)", "Sayıyı yukarı yuvarlar "),
            ("ABS", "MUTLAK(sayı)", "Sayının mutlak değerini verir"),
            ("MIN", "EN_KÜÇÜK(değer1; değer2; …)", "Sayıların en küçüğünü verir"),
            ("MAX", "EN_BÜYÜK(değer1; değer2; …)", "Sayıların en büyüğünü verir"),
            ("SUM",   "TOPLAM(değer1; değer2; …)", "Sayıların toplamını verir"),
            ("LEFT", "SOLDAN(metin; uzunluk)", "Metnin baştaki belirtilen karakter sayısını verir"),
            ("RIGHT", "SAĞDAN(metin; uzunluk)", "Metnin sondaki belirtilen karakter sayısını verir"),
            ("MID", "ORTA(metin; başlangıç; [uzunluk])", "Metnin belirtilen konumundan itibaren karakter alır"),
            ("WORD", "KELİME(metin; sıra)", "Metindeki belirtilen kelimeyi verir (boşluklarla ayrılmış)"),
            ("WORDS", "KELİMELER(metin; sıra; [adet])", "Metindeki belirli aralıktaki kelimeleri verir"),
            ("UPPER", "BÜYÜK(metin)", "Metni BÜYÜK HARFE çevirir"),
            ("LOWER", "KÜÇÜK(metin)", "Metni küçük harfe çevirir"),
            ("TRIM", "KIRP(metin)", "Baş ve sondaki boşlukları siler"),
            ("LEN", "UZUNLUK(metin)", "Metnin karakter sayısını verir"),
            ("SUBSTITUTE", "YERİNE(metin; aranan; yerine)", "Metinde geçen bir parçayı başka bir metinle değiştirir"),
            ("FORMAT", "BİÇİM(sayı; [biçim])", "Sayıyı belirtilen biçime göre metne çevirir (ör. BİÇİM(21,5; \"N2\") → \"21,50\")"),
            ("IF", "EĞER(koşul; doğruysa; yanlışsa)", "Koşula göre iki ifadeden birini döndürür"),
            ("IFEMPTY", "EMPTY(ifade; yerine)`", "İfade boşsa yerine geçeni, değilse ifadeyi kullanır"),
            ("CONCAT", "BİRLEŞTİR(değer1; değer2; …)", "Değerleri üst üste ekler"),
            ("DATE", "TARİH([biçim])", "Bugünün tarihini verir; biçim verilmezse gg.aa.yyyy"),
            ("YEAR", "YIL([biçim])", "Bugünün, dd.MM.yyyy gibi tam bir tarihse o tarihin yıl bileşenini verir; biçim verilmezse yyyy"),
        };

        /// <summary>
        /// The parser evaluates every argument before this is called, so IF and IFEMPTY do not
        /// short-circuit. An error raised in the branch that is not taken still aborts the whole
        /// expression.
        /// </summary>
        public static Value Evaluate(string name, List<Value> args)
        {
            var empty = Value.Empty;
            switch (name)
            {
                case "IF":
                    // One argument is not enough: IF(x) returns empty. The condition goes through
                    // Truthy, so comparison results ("1" or empty) and plain numbers both work as
                    // conditions.
                    if (args.Count < 2) return empty;
                    return Truthy(args.Count > 0 ? args[0] : empty) ? args[1] : (args.Count > 2 ? args[2] : empty);

                case "IFEMPTY":
                    // Whitespace-only text counts as empty, as does a missing first argument;
                    // without a fallback argument the result is empty text.
                    if (string.IsNullOrWhiteSpace(args.AsText(0))) return args.Count > 1 ? args[1] : empty;
                    return args[0];

                case "ROUND":
                    if (!args.TryGetNumber(0, out var roundValue)) return empty;
                    // A missing or non-numeric digit count becomes 0, and a count outside 0..10 is
                    // reset to 0 rather than clamped. ROUND(1,25; 11) therefore rounds to a whole
                    // number.
                    int digits = args.Count > 1 ? (int)args.AsNumber(1) : 0;
                    if (digits < 0 || digits > 10) digits = 0;
                    // Midpoints round away from zero, so ROUND(2,5) gives 3 and ROUND(-2,5) gives
                    // -3.
                    return Value.From(Math.Round(roundValue, digits, MidpointRounding.AwayFromZero));

                case "FLOOR":
                    if (!args.TryGetNumber(0, out var floorValue)) return empty;
                    return Value.From(Math.Floor(floorValue));

                case "CEIL":
                    if (!args.TryGetNumber(0, out var ceilValue)) return empty;
                    return Value.From(Math.Ceiling(ceilValue));

                case "ABS":
                    if (!args.TryGetNumber(0, out var absValue)) return empty;
                    return Value.From(Math.Abs(absValue));

                case "MIN":
                case "MAX":
                case "SUM":
                {
                    // Arguments that do not read as numbers, including empty placeholders, are
                    // dropped instead of failing. SUM(1; "x"; 2) gives 3, and only an
                    // all-non-numeric list gives empty.
                    var numbers = args.Where(a => a.TryGetNumber(out _)).Select(a => a.AsNumber()).ToList();
                    if (numbers.Count == 0) return empty;
                    return Value.From(name switch
                    {
                        "MIN" => numbers.Min(),
                        "MAX" => numbers.Max(),
                        _ => numbers.Sum()
                    });
                }

                case "LEFT":
                {
                    var text = args.AsText(0);
                    // The length is truncated toward zero by the cast (2,9 becomes 2), and a
                    // missing length reads as 0, which gives empty.
                    int n = (int)args.AsNumber(1);
                    if (n <= 0 || text.Length == 0) return empty;
                    return new Value(n >= text.Length ? text : text.Substring(0, n));
                }

                case "RIGHT":
                {
                    var text = args.AsText(0);
                    int n = (int)args.AsNumber(1);
                    if (n <= 0 || text.Length == 0) return empty;
                    // A length at or beyond the text length returns the whole text.
                    // RIGHT("abcdef"; 2) gives "ef".
                    return new Value(n >= text.Length ? text : text.Substring(text.Length - n));
                }

                case "MID":
                {
                    var text = args.AsText(0);
                    // Positions are 1-based, and a start below 1 is treated as 1. Without a third
                    // argument, length is int.MaxValue, meaning "to the end".
                    int start = Math.Max(1, (int)args.AsNumber(1));
                    int length = args.Count > 2 ? (int)args.AsNumber(2) : int.MaxValue;
                    if (start > text.Length || length <= 0) return empty;
                    int zeroStart = start - 1;
                    // take keeps the substring inside the text. MID("abcdef"; 3; 2): zeroStart 2,
                    // take min(2, 4) = 2, giving "cd". MID("abc"; 2): take min(MaxValue, 2) = 2,
                    // giving "bc".
                    int take = Math.Min(length, text.Length - zeroStart);
                    return new Value(text.Substring(zeroStart, take));
                }

                case "WORD":
                {
                    // Runs of spaces, tabs and line breaks count as one separator, so WORD("a  b
                    // c"; 2) gives "b". Positions are 1-based.
                    var words = SplitWords(args.AsText(0));
                    int n = (int)args.AsNumber(1);
                    if (n < 1 || n > words.Length) return empty;
                    return new Value(words[n - 1]);
                }

                case "WORDS":
                {
                    var words = SplitWords(args.AsText(0));
                    int start = (int)args.AsNumber(1);
                    // The count defaults to 1. Take stops at the last word, so WORDS("a b c d"; 2;
                    // 5) gives "b c d".
                    int count = args.Count > 2 ? (int)args.AsNumber(2) : 1;
                    if (start < 1 || start > words.Length || count <= 0) return empty;
                    // Words are rejoined with single spaces, so the original spacing between them
                    // is not kept.
                    return new Value(string.Join(" ", words.Skip(start - 1).Take(count)));
                }

                // Case conversion uses invariant-culture rules, not the current culture.
                case "UPPER": return new Value(args.AsText(0).ToUpperInvariant());
                case "LOWER": return new Value(args.AsText(0).ToLowerInvariant());
                case "TRIM":  return new Value(args.AsText(0).Trim());

                // Length counts UTF-16 code units, and the result comes back as numeric text
                // through Value.From.
                case "LEN":   return Value.From(args.AsText(0).Length);

                case "SUBSTITUTE":
                {
                    var text = args.AsText(0);
                    var find = args.AsText(1);
                    var replace = args.AsText(2);
                    // string.Replace throws on an empty search string, so an empty search returns
                    // the text unchanged instead.
                    if (string.IsNullOrEmpty(find)) return new Value(text);
                    // Replaces every occurrence, using ordinal, case-sensitive matching.
                    return new Value(text.Replace(find, replace));
                }

                case "CONCAT":
                {
                    var sb = new StringBuilder();
                    // Appends the text of all arguments with no separator. CONCAT() with no
                    // arguments gives empty text.
                    foreach (var arg in args) sb.Append(arg.AsText());
                    return new Value(sb.ToString());
                }

                case "FORMAT":
                {
                    if (!args.TryGetNumber(0, out var num)) return empty;
                    // With no second argument, the format is "N2". An invalid format string throws
                    // FormatException, which the catch turns into empty text.
                    var format = args.Count > 1 ? args.AsText(1) : "N2";
                    try { return new Value(num.ToString(format, CultureInfo.CurrentCulture)); }
                    catch { return empty; }
                }

                case "DATE":
                case "YEAR":
                {
                    // A blank or missing format falls back to dd.MM.yyyy for DATE and yyyy for
                    // YEAR. The value is the local current time, formatted in the current culture.
                    var format = args.Count > 0 && args.AsText(0).Trim().Length > 0 ? args.AsText(0).Trim() : (name == "DATE" ? "dd.MM.yyyy" : "yyyy");
                    try { return new Value(DateTime.Now.ToString(format, CultureInfo.CurrentCulture)); }
                    catch { return empty; }
                }

                default:
                    // Names are compared after invariant uppercasing, so only the exact ASCII keys
                    // above match.
                    throw new ExpressionEngine.ExpressionException($"Bilinmeyen işlev: \"{name}\"");
            }
        }

        /// <summary>
        /// Blank text is false. Text that reads as a number is false only when it is within 1e-12
        /// of zero. Any other text, such as "abc", is true. Text such as "x0" reads as 0 and is
        /// therefore false.
        /// </summary>
        private static bool Truthy(Value value)
        {
            if (string.IsNullOrWhiteSpace(value.Raw)) return false;
            return value.TryGetNumber(out var n) ? Math.Abs(n) > 1e-12 : true;
        }

        /// <summary>
        /// RemoveEmptyEntries keeps runs of whitespace from producing empty words.
        /// </summary>
        private static string[] SplitWords(string text) => (text ?? string.Empty).Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// These helpers turn a missing argument into empty text, 0 or false, so no case needs its
        /// own bounds check.
        /// </summary>
        private static string AsText(this List<Value> args, int index) => index < args.Count ? args[index].AsText() : string.Empty;

        private static double AsNumber(this List<Value> args, int index) => index < args.Count ? args[index].AsNumber() : 0;

        /// <summary>
        /// number is set before the bounds check, so it is 0 whenever the argument is missing.
        /// </summary>
        private static bool TryGetNumber(this List<Value> args, int index, out double number)
        {
            number = 0;
            return index < args.Count && args[index].TryGetNumber(out number);
        }
    }
}
