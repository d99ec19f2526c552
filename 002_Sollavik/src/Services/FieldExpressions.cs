/*
 * Evaluates a label template's field expressions against one data row, and separately checks a
 * template for circular references between fields. In TextOf, a plain field returns its bound row
 * value, while an expression field goes to ExpressionEngine with Lookup as the name resolver.
 * Lookup sends '@' names back into TextOf, so one field can use another's computed text. Results
 * are memoised per instance, the in-progress set stops recursion at run time, and the static
 * FindCycle walks the same references ahead of time. Errors are not thrown; they are kept in
 * LastError, and each new error replaces the last.
 */
using System;
using System.Collections.Generic;
using Sollavik.Models;

namespace Sollavik.Services
{
    public sealed class FieldExpressions
    {
        private readonly LabelRow Row;
        private readonly TemplateSettings Tmpl;

        /// <summary>
        /// Keys of fields whose evaluation is under way; meeting one again means the chain of '@'
        /// references has looped back.
        /// </summary>
        private readonly HashSet<string> InProgress =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Computed text per field key for this row. Results that came with an error are cached as
        /// well.
        /// </summary>
        private readonly Dictionary<string, string> Memo =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string? LastError { get; private set; }

        public FieldExpressions(LabelRow row, TemplateSettings tmpl)
        {
            Row = row;
            Tmpl = tmpl;
        }

        public string TextOf(FieldSettings field)
        {
            if (string.IsNullOrWhiteSpace(field.Expression))
                return ValueOf(field);

            // Fields are keyed by Id, or by Label when Id is empty; FindCycle uses the same keys.
            var key = Key(field);
            if (Memo.TryGetValue(key, out var cached)) return cached;

            // A field already being evaluated yields empty text and a cycle message instead of
            // recursing again. The finally block releases the key, and a completed result is
            // served from Memo afterwards.
            if (!InProgress.Add(key))
            {
                LastError = LOC.CYKL + field.Label + LOC.KRAJ;
                return LOC.PRAZAN;
            }

            try
            {
                var result = ExpressionEngine.Evaluate(field.Expression, Lookup, out var error);
                if (error != null) LastError = field.Label + LOC.GRESKA + error;
                Memo[key] = result;
                return result;
            }
            finally
            {
                InProgress.Remove(key);
            }
        }

        public string Eval(string? expression)
        {
            if (string.IsNullOrWhiteSpace(expression)) return LOC.PRAZAN;
            var result = ExpressionEngine.Evaluate(expression, Lookup, out var error);
            if (error != null) LastError = error;
            return result;
        }

        /// <summary>
        /// Treats the result as a truth value. Empty or whitespace text, an evaluation error, or a
        /// number within 1e-12 of zero is false; any other text is true. For example, "0,0" becomes
        /// "0.0" and is false, while "2" or "abc" is true.
        /// </summary>
        public bool Test(string? condition)
        {
            if (string.IsNullOrWhiteSpace(condition)) return false;
            var value = ExpressionEngine.Evaluate(condition, Lookup, out var error);
            if (error != null) { LastError = error; return false; }
            if (string.IsNullOrWhiteSpace(value)) return false;
            return !(double.TryParse(value.Replace(',', '.'),
                       System.Globalization.NumberStyles.Any,
                       System.Globalization.CultureInfo.InvariantCulture,
                       out var number) && Math.Abs(number) < 1e-12);
        }

        /// <summary>
        /// A name starting with '@' resolves to another field's computed text, found by label or
        /// id, and an unknown field gives empty text. Any other name is read from the row.
        /// </summary>
        private string Lookup(string name)
        {
            var n = (name ?? LOC.PRAZAN).Trim();
            if (n.Length == 0) return LOC.PRAZAN;

            if (n[0] == '@')
            {
                var referenced = FieldByName(n.Substring(1).Trim());
                return referenced != null ? TextOf(referenced) : LOC.PRAZAN;
            }

            return Row.GetFieldText(n, Tmpl);
        }

        /// <summary>
        /// Returns the first field whose label matches ignoring case in the current culture, or
        /// whose id matches ignoring case ordinally. The static overload below uses the same rules.
        /// </summary>
        private FieldSettings? FieldByName(string name)
        {
            foreach (var f in Tmpl.Fields)
            {
                if (string.Equals(f.Label, name, StringComparison.CurrentCultureIgnoreCase) ||
                    string.Equals(f.Id, name, StringComparison.OrdinalIgnoreCase))
                    return f;
            }
            return null;
        }

        private static string Key(FieldSettings f)
            => string.IsNullOrEmpty(f.Id) ? f.Label : f.Id;

        private string ValueOf(FieldSettings f)
        {
            if (f.FieldType == FieldType.StaticText) return f.StaticText ?? LOC.PRAZAN;
            var binding = string.IsNullOrEmpty(f.Binding) ? f.Id : f.Binding;
            return Row.GetFieldText(binding, Tmpl);
        }

        /// <summary>
        /// Runs a depth-first search over every field's references and returns the first loop
        /// found, as labels joined by the separator, or null when there is none.
        /// </summary>
        public static string? FindCycle(TemplateSettings tmpl)
        {
            var verified = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var onStack = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var stack = new List<string>();

            foreach (var f in tmpl.Fields)
            {
                var cycle = Visit(f, tmpl, verified, onStack, stack);
                if (cycle != null) return cycle;
            }
            return null;
        }

        private static string? Visit(
            FieldSettings f,
            TemplateSettings tmpl,
            HashSet<string> verified,
            HashSet<string> onStack,
            List<string> stack)
        {
            var key = Key(f);
            // A field whose references were already fully explored without a loop is skipped, so
            // shared targets are walked once.
            if (verified.Contains(key)) return null;

            // onStack holds keys but stack holds labels, so the loop is cut out by label. For
            // example, with A referring to B and B to A, the walk meets A again with stack [A, B]
            // and reports A, B, A. If the label is not on the stack, the repeated label is
            // reported twice.
            if (!onStack.Add(key))
            {
                var start = stack.IndexOf(f.Label);
                var cycle = start < 0
                    ? new List<string> { f.Label }
                    : stack.GetRange(start, stack.Count - start);
                cycle.Add(f.Label);
                return string.Join(LOC.STRELICA_STABLO, cycle);
            }

            stack.Add(f.Label);
            try
            {
                foreach (var reference in ReferencedFields(f.Expression))
                {
                    var target = FieldByName(tmpl, reference);
                    if (target == null) continue;

                    var cycle = Visit(target, tmpl, verified, onStack, stack);
                    if (cycle != null) return cycle;
                }

                verified.Add(key);
                return null;
            }
            finally
            {
                // Runs on every exit, including an early return with a cycle, so stack and onStack
                // stay in step.
                onStack.Remove(key);
                stack.RemoveAt(stack.Count - 1);
            }
        }

        /// <summary>
        /// Scans each '{' with the first '}' after it, so braces do not nest, and an unmatched '{'
        /// ends the scan. When the trimmed inner text starts with LOC.FORMATTED_PREFIX, it is
        /// yielded without its first character.
        /// </summary>
        public static IEnumerable<string> ReferencedFields(string? expression)
        {
            if (string.IsNullOrEmpty(expression)) yield break;

            var e = expression!;
            var start = 0;
            while (start < e.Length)
            {
                var open = e.IndexOf('{', start);
                if (open < 0) yield break;
                var close = e.IndexOf('}', open + 1);
                if (close < 0) yield break;

                var content = e.Substring(open + 1, close - open - 1).Trim();
                if (content.StartsWith(LOC.FORMATTED_PREFIX))
                    yield return content.Substring(1).Trim();

                start = close + 1;
            }
        }

        private static FieldSettings? FieldByName(TemplateSettings tmpl, string name)
        {
            foreach (var f in tmpl.Fields)
            {
                if (string.Equals(f.Label, name, StringComparison.CurrentCultureIgnoreCase) ||
                    string.Equals(f.Id, name, StringComparison.OrdinalIgnoreCase))
                    return f;
            }
            return null;
        }
    }
}
