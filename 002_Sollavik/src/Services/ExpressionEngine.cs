/*
 * Evaluates text expressions to a string. Evaluate builds a Parser over the expression and the
 * caller's lookup, parses one comparison, requires the whole input to be consumed, and returns the
 * result as text. The Parser descends through comparison, & concatenation, + and -, * and /, unary
 * minus and primary terms, each level calling the next, with all of them sharing one position
 * cursor. Every intermediate result is a Value holding a string: numbers are re-read from text at
 * each step and written back through Value.From. Syntax errors raise ExpressionException and
 * produce empty output with a message, while non-numeric arithmetic quietly produces empty text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Sollavik.Services
{
    /// <summary>
    /// Koşullu metin alanları için basit bir ifade motoru. Bir ifade, "{Alan Anahtarı}"
    /// değer yer tutucuları, metin/sayı değişmezleri, karşılaştırmalar, + ve - toplama/çıkarma, * ve / sayı çarpma/bölme,
    /// & metin birleştirme ve işlevlerden oluşabilir.
    /// </summary>
    public static class ExpressionEngine
    {
        /// <param name="lookup">{Alan Anahtarı} yer tutucusunun çağırıcı tarafından çözilen değeri.</param>
        public static string Evaluate(string? expression, Func<string, string?> lookup)
            => Evaluate(expression, lookup, out _);

        /// <summary>İfadeyi değerlendirir; ayrıştırma hatalarını
        /// <paramref name="error"/> ile raporlar. Boş/eksik ifade boş metin döndürür.</summary>
        public static string Evaluate(string? expression, Func<string, string?> lookup, out string? error)
        {
            // error is reset first, so a successful evaluation reports null.
            error = null;
            // Blank input returns empty text with no error, without creating a parser.
            if (string.IsNullOrWhiteSpace(expression)) return string.Empty;
            try
            {
                var p = new Parser(expression, lookup);
                var result = p.ParseComparison();
                p.EnsureEnd();
                return result.AsText();
            }
            catch (ExpressionException ex)
            {
                error = ex.Message;
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Yedek: beklenmeyen ayrıştırıcı davranışı çağırıcı tarafında çökme olarak yüzeye çıkmasın.
                error = ex.Message;
                return string.Empty;
            }
        }

        public static string? Validate(string? expression)
        {
            // Every placeholder resolves to "1", so only syntax errors and unknown function names
            // are reported. The result is null when the expression parses.
            Evaluate(expression, _ => "1", out var error);
            return error;
        }

        /// <summary>
        /// An immutable wrapper around the text of a value. Numbers, comparison results and
        /// placeholder values are all carried as text and parsed on demand.
        /// </summary>
        internal readonly struct Value
        {
            public static readonly Value Empty = new(string.Empty);
            public string Raw { get; }

            /// <summary>
            /// Passing null stores empty text.
            /// </summary>
            public Value(string? raw) => Raw = raw ?? string.Empty;

            /// <summary>
            /// Results are written in the current culture, so under a comma-decimal culture 2.5
            /// becomes "2,5"; TryGetNumber accepts either separator, so it still reads back. No
            /// exponent is written (1/100000 gives "0.00001"), since TryGetNumber stops at its letter.
            /// </summary>
            public static Value From(double n) => new(n.ToString("0.##############################", CultureInfo.CurrentCulture));

            /// <summary>Sayı ayrıştırmak için ondalık ayırıcı hem nokta hem virgül olabilir; uydurma değer yerine başarısız olur.</summary>
            public bool TryGetNumber(out double number)
            {
                number = 0;
                if (string.IsNullOrWhiteSpace(Raw)) return false;
                var builder = new StringBuilder();
                var hasSeparator = false;
                // The scan skips leading non-number characters, takes digits, the first ',' or '.'
                // (normalized to '.') and a '-' before any digit, then stops at the first other
                // character. "abc12,5 kg" reads 12.5, "5-3" reads 5, and "-" or "abc" fail.
                var input = Raw.Trim();
                for (var i = 0; i < input.Length; i++)
                {
                    var c = input[i];
                    if (char.IsDigit(c)) builder.Append(c);
                    else if ((c == ',' || c == '.') && !hasSeparator) { builder.Append('.'); hasSeparator = true; }
                    else if (c == '-' && builder.Length == 0) builder.Append('-');
                    else if (builder.Length > 0) break;
                }
                // The builder holds only digits, at most one '.', and an optional leading '-', so
                // parsing with the invariant culture is independent of the current culture.
                return double.TryParse(builder.ToString(), NumberStyles.Any,
                    CultureInfo.InvariantCulture, out number);
            }

            /// <summary>
            /// Missing or non-numeric text is indistinguishable from 0 here. Callers that must tell
            /// them apart use TryGetNumber.
            /// </summary>
            public double AsNumber() => TryGetNumber(out var n) ? n : 0;

            public string AsText() => Raw ?? string.Empty;
        }

        /// <summary>
        /// Signals errors that Evaluate reports through its error out-parameter.
        /// </summary>
        internal sealed class ExpressionException : Exception
        {
            public ExpressionException(string message) : base(message) { }
        }

        /// <summary>
        /// Recursive-descent parser that evaluates as it parses, so there is no separate syntax
        /// tree. A Parser is single-use because its position only moves forward.
        /// </summary>
        internal sealed class Parser
        {
            private readonly string _input;
            private readonly Func<string, string?> _lookup;
            /// <summary>
            /// Index of the next unread character. Every parse method leaves it just past what it
            /// consumed.
            /// </summary>
            private int _pos;

            public Parser(string input, Func<string, string?> lookup)
            {
                _input = input;
                _lookup = lookup;
            }

            private void SkipWhitespace()
            {
                while (_pos < _input.Length && char.IsWhiteSpace(_input[_pos])) _pos++;
            }

            /// <summary>
            /// Skips whitespace first, so spaces are allowed before ')', ';' and '('.
            /// </summary>
            private bool Match(char c)
            {
                SkipWhitespace();
                if (_pos < _input.Length && _input[_pos] == c) { _pos++; return true; }
                return false;
            }

            /// <summary>
            /// Returns '\0' at the end of input, which never equals ')'.
            /// </summary>
            private char Peek()
            {
                SkipWhitespace();
                return _pos < _input.Length ? _input[_pos] : '\0';
            }

            /// <summary>
            /// Rejects leftover input. With "1 2", parsing stops after 1 and this throws on "2".
            /// </summary>
            public void EnsureEnd()
            {
                SkipWhitespace();
                if (_pos < _input.Length) throw new ExpressionException($"Beklenmeyen \"{_input[_pos]}\"");
            }

            /// <summary>
            /// Parses at most one comparison. "1&lt;2&lt;3" returns after the first comparison, and
            /// EnsureEnd then rejects the second '&lt;'. The result is "1" for true and empty text
            /// for false.
            /// </summary>
            public Value ParseComparison()
            {
                var left = ParseAppend();
                SkipWhitespace();
                // Two-character operators come first so that "<=" and "<>" are not read as "<"
                // followed by a stray character.
                foreach (var op in new[] { "<>", "<=", ">=", "=", "<", ">" })
                {
                    if (_pos + op.Length <= _input.Length && _input.Substring(_pos, op.Length) == op)
                    {
                        _pos += op.Length;
                        var right = ParseAppend();
                        return new Value(Compare(left, right, op) ? "1" : string.Empty);
                    }
                }
                return left;
            }

            /// <summary>Sayılar olarak yorumlanabilirse sayı karşılaştırması, aksi halde metinsel (kültüre duyarlı) karşılaştırma.</summary>
            private static bool Compare(Value left, Value right, string op)
            {
                // Both sides must read as numbers for a numeric comparison. Because number reading
                // is lenient, "5 kg" = "5,0" is true. = and <> allow a 1e-9 tolerance, while the
                // ordering operators compare exactly.
                if (left.TryGetNumber(out var leftNum) && right.TryGetNumber(out var rightNum))
                {
                    return op switch
                    {
                        "=" => Math.Abs(leftNum - rightNum) < 1e-9,
                        "<>" => Math.Abs(leftNum - rightNum) >= 1e-9,
                        ">" => leftNum > rightNum,
                        "<" => leftNum < rightNum,
                        ">=" => leftNum >= rightNum,
                        "<=" => leftNum <= rightNum,
                        _ => false
                    };
                }
                // Text comparison follows the current culture, so the order can differ between
                // cultures. Empty text sorts before any non-empty text.
                var comparison = string.Compare(left.AsText(), right.AsText(), StringComparison.CurrentCulture);
                return op switch
                {
                    "=" => comparison == 0,
                    "<>" => comparison != 0,
                    ">" => comparison > 0,
                    "<" => comparison < 0,
                    ">=" => comparison >= 0,
                    "<=" => comparison <= 0,
                    _ => false
                };
            }

            /// <summary>
            /// &amp; binds looser than + and always yields text, so 1+2 &amp; 3 gives "33".
            /// </summary>
            private Value ParseAppend()
            {
                var left = ParseAdditive().AsText();
                while (true)
                {
                    SkipWhitespace();
                    if (_pos < _input.Length && _input[_pos] == '&')
                    {
                        _pos++;
                        var right = ParseAdditive().AsText();
                        left += right;
                        continue;
                    }
                    break;
                }
                return new Value(left);
            }

            /// <summary>
            /// Left-associative: 10-2-3 gives 5. Each step re-reads the text written by the
            /// previous Value.From.
            /// </summary>
            private Value ParseAdditive()
            {
                var left = ParseMultiplicative();
                while (true)
                {
                    SkipWhitespace();
                    if (_pos >= _input.Length || (_input[_pos] != '+' && _input[_pos] != '-')) break;
                    var op = _input[_pos];
                    _pos++;
                    var right = ParseMultiplicative();
                    // A single non-numeric operand empties the whole additive chain; the remaining
                    // terms are still parsed, and the empty left side keeps the result empty.
                    if (!left.TryGetNumber(out var l) || !right.TryGetNumber(out var r))
                    {
                        left = Value.Empty; // sessiz ön izleme parantez grubunda patlamak yerine boş çözer
                        continue;
                    }
                    left = Value.From(op == '+' ? l + r : l - r);
                }
                return left;
            }

            private Value ParseMultiplicative()
            {
                // Unary minus is parsed below this level, so -2*3 is (-2)*3.
                var left = ParseUnary();
                while (true)
                {
                    SkipWhitespace();
                    if (_pos >= _input.Length || (_input[_pos] != '*' && _input[_pos] != '/')) break;
                    var op = _input[_pos];
                    _pos++;
                    var right = ParseUnary();
                    // Division by (near) zero gives empty text instead of infinity; like a
                    // non-numeric operand, it empties the rest of the chain, which is still parsed.
                    if (!left.TryGetNumber(out var l) || !right.TryGetNumber(out var r)
                        || (op == '/' && Math.Abs(r) < 1e-12))
                    {
                        left = Value.Empty; // sessiz ön izleme parantez grubunda patlamak yerine boş çözer
                        continue;
                    }
                    // 7/2 gives 3.5, which the current culture writes as "3,5" or "3.5".
                    left = Value.From(op == '*' ? l * r : l / r);
                }
                return left;
            }

            /// <summary>
            /// A number literal never carries a sign, so negative numbers come from here. Recursion
            /// allows --3, which gives 3.
            /// </summary>
            private Value ParseUnary()
            {
                SkipWhitespace();
                if (_pos < _input.Length && _input[_pos] == '-')
                {
                    _pos++;
                    var value = ParseUnary();
                    if (!value.TryGetNumber(out var n)) return Value.Empty; // sessiz ön izleme
                    return Value.From(-n);
                }
                return ParsePrimary();
            }

            /// <summary>
            /// Dispatches on the first non-space character. Running out of input, as in "1+",
            /// raises the "İfade eksik" error.
            /// </summary>
            private Value ParsePrimary()
            {
                SkipWhitespace();
                if (_pos >= _input.Length) throw new ExpressionException("İfade eksik");
                var c = _input[_pos];
                if (c == '(')
                {
                    _pos++;
                    // Parenthesized groups re-enter the top level, so a comparison can be nested
                    // inside arithmetic or function arguments.
                    var inner = ParseComparison();
                    if (!Match(')')) throw new ExpressionException("\")\" bekleniyordu");
                    return inner;
                }
                if (c == '"') return ParseStringLiteral();
                if (c == '{') return ParsePlaceholder();
                // A literal may begin with a separator: ".5" reads as 0.5.
                if (char.IsDigit(c) || c == ',' || c == '.') return ParseNumberLiteral();
                if (char.IsLetter(c)) return ParseFunction();
                throw new ExpressionException($"Beklenmeyen \"{c}\"");
            }

            /// <summary>
            /// The only escape is a backslash, which takes the following character literally; "\n"
            /// yields "n", not a line break.
            /// </summary>
            private Value ParseStringLiteral()
            {
                _pos++; // açılış tırnağı
                var sb = new StringBuilder();
                while (_pos < _input.Length && _input[_pos] != '"')
                {
                    if (_input[_pos] == '\\' && _pos + 1 < _input.Length) _pos++; // kaçan sonraki karakter değişmez
                    sb.Append(_input[_pos]);
                    _pos++;
                }
                // A backslash as the last character escapes nothing, so the literal is still
                // unclosed.
                if (_pos >= _input.Length) throw new ExpressionException("Kapatılmamış metin değişmezi");
                _pos++; // kapanış tırnağı
                return new Value(sb.ToString());
            }

            /// <summary>
            /// Everything up to the first '}' is the key, trimmed, with no nesting or escapes.
            /// </summary>
            private Value ParsePlaceholder()
            {
                _pos++;
                var sb = new StringBuilder();
                while (_pos < _input.Length && _input[_pos] != '}')
                {
                    sb.Append(_input[_pos]);
                    _pos++;
                }
                if (_pos >= _input.Length) throw new ExpressionException("] bekleniyordu");
                _pos++;
                var name = sb.ToString().Trim();
                // The lookup runs during parsing. A null result becomes empty text.
                return new Value(_lookup(name) ?? string.Empty);
            }

            /// <summary>
            /// The first ',' or '.' is stored as '.', and a second one ends the literal. "1,2,3"
            /// reads "1.2", and EnsureEnd then rejects the remaining ",".
            /// </summary>
            private Value ParseNumberLiteral()
            {
                var sb = new StringBuilder();
                var hasSeparator = false;
                while (_pos < _input.Length)
                {
                    var c = _input[_pos];
                    if (char.IsDigit(c)) { sb.Append(c); }
                    else if ((c == ',' || c == '.') && !hasSeparator) { sb.Append('.'); hasSeparator = true; }
                    else break;
                    _pos++;
                }
                // The literal stays as text and is converted only when an operator or function
                // reads it.
                return new Value(sb.ToString());
            }

            /// <summary>
            /// A name is letters, digits and underscores, uppercased with invariant rules. A bare
            /// word with no "(" raises an error.
            /// </summary>
            private Value ParseFunction()
            {
                var sb = new StringBuilder();
                while (_pos < _input.Length && (char.IsLetterOrDigit(_input[_pos]) || _input[_pos] == '_'))
                {
                    sb.Append(_input[_pos]);
                    _pos++;
                }
                var name = sb.ToString().ToUpperInvariant();
                if (!Match('(')) throw new ExpressionException($"\"{name}\" için \"(\" bekleniyordu");
                var args = new List<Value>();
                // Allows an empty argument list such as DATE(). A trailing ';' fails because
                // ParsePrimary then meets ')'.
                if (Peek() != ')')
                {
                    do
                    {
                        args.Add(ParseComparison());
                    } while (Match(';'));
                }
                if (!Match(')')) throw new ExpressionException($"\"{name}\" için \")\" bekleniyordu");
                // All arguments are fully evaluated, left to right, before dispatch.
                return FunctionEvaluator.Evaluate(name, args);
            }
        }
    }
}
