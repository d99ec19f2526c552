/*
 * Describes the digit layout of a weight or price barcode as an ordered list of sections whose
 * lengths should add up to PayloadLength. Templates come from the built-in presets, from a text
 * mask parsed by FromMask, or from JSON, which skips the computed properties. Build fills each
 * section from its source and fits it to the section length. It then appends the check digit from
 * BarcodeService.Checksum. It returns null while the sections do not add up to PayloadLength.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Sollavik.Services;
using Newtonsoft.Json;

namespace Sollavik.Models
{
    /// <summary>
    /// Szablon numeru wagowego: kolejność i rozmiar sekcji (stały prefiks, kod towaru,
    /// waga, cena...). Suma długości sekcji = PayloadLength; cyfra kontrolna jest
    /// dopisywana na końcu.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class WeightBarcodeTemplate
    {
        public string Name { get; set; } = Strings.DefaultTemplateName();
        public string Symbology { get; set; } = Strings.DefaultSymbology();
        /// <summary>
        /// The default of 12 matches the presets, whose sections each total 12; FromMask replaces
        /// it with the parsed length.
        /// </summary>
        public int PayloadLength { get; set; } = 12;

        /// <summary>Kolejność członów kodu (sumuje się do PayloadLength).</summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<BarcodeSection> Sections { get; set; } = new List<BarcodeSection>();

        /// <summary>Alternatywny stały prefiks używany przy Build z alternateMode; null gdy
        /// brak.</summary>
        public string? AlternatePrefix { get; set; }

        public string ItemCodeKey { get; set; } = Strings.DefaultItemCodeKey();

        /// <summary>Wartość pierwszej sekcji Type=Fixed; zapis tylko przy zgodnej długości.</summary>
        [JsonIgnore]
        public string Prefix
        {
            get
            {
                // Only the first Fixed section counts; a template without one reports the no-value
                // text.
                foreach (BarcodeSection section in Sections)
                {
                    if (section.Type != BarcodeSectionType.Fixed) continue;
                    return section.Value ?? Strings.NoValue();
                }
                return Strings.NoValue();
            }
            set
            {
                foreach (BarcodeSection section in Sections)
                {
                    if (section.Type != BarcodeSectionType.Fixed) continue;
                    // The prefix changes only to a value as long as the first Fixed section, which
                    // keeps the total length. A null or wrongly sized value is ignored, and with
                    // no Fixed section nothing changes.
                    if (value != null && value.Length == section.Length) section.Value = value;
                    return;
                }
            }
        }

        /// <summary>Wbudowane szablony.</summary>
        public static WeightBarcodeTemplate[] Presets() => new WeightBarcodeTemplate[]
        {
            Default(),
            ElicomStyle(),
            PricePreset()
        };

        public static WeightBarcodeTemplate PricePreset()
        {
            // Same layout as Default, except that the last five digits carry a price with two
            // decimals instead of a weight.
            return new WeightBarcodeTemplate
            {
                Name = Strings.PricePresetName(),
                Sections =
                {
                    new BarcodeSection { Type = BarcodeSectionType.Fixed, Value = Strings.PricePresetPrefix(), Length = 2 },
                    new BarcodeSection { Type = BarcodeSectionType.ItemCode, Length = 5 },
                    new BarcodeSection { Type = BarcodeSectionType.Price, Length = 5, Decimals = 2 }
                }
            };
        }

        /// <summary>Odtwarza szablon z maski tekstowej (cyfry = stały prefiks, X = kod towaru,
        /// W = waga, P = cena, L = pole z pliku danych, C = cyfra kontrolna). Zwraca null dla
        /// pustej maski, nieznanego znaku lub maski bez sekcji.</summary>
        public static WeightBarcodeTemplate? FromMask(string? mask)
        {
            // Example: "21XXXXXWW.WWWC" gives Fixed "21" (2), ItemCode (5), Weight (5, 3 decimals)
            // and a check digit. The point is not counted, so PayloadLength is 12 and the default
            // symbology is chosen.
            if (string.IsNullOrWhiteSpace(mask)) return null;
            // Upper-casing lets lower-case letters match, while Name keeps the trimmed mask as
            // typed.
            string upper = mask.Trim().ToUpperInvariant();
            WeightBarcodeTemplate template = new WeightBarcodeTemplate { Name = mask.Trim() };
            StringBuilder fixedText = new StringBuilder();
            // run holds the letter of the section being collected ('\0' when none is open); runLen
            // counts its characters and runDecimals those after a point.
            char run = '\0';        // бегущий символ карты (D/X/W/P/L)
            int runLen = 0;
            int runDecimals = 0;
            bool frac = false;      // дробная часть(после точки)
            bool hasCheckDigit = false;

            foreach (char raw in upper)
            {
                // Every digit maps to 'D', so consecutive digits form one Fixed section whose
                // value is those digits.
                char ch = char.IsDigit(raw) ? 'D' : raw;
                if (ch == '.')
                {
                    // Kropka dziesiętna liczy się tylko w polu wagi lub ceny.
                    if (run == 'W' || run == 'P') frac = true;
                    continue;
                }
                // C closes the open section and only sets the check-digit flag. It adds no length
                // and may appear anywhere.
                if (ch == 'C') { FlushRun(); hasCheckDigit = true; continue; }
                // Any other character, including an inner space, rejects the whole mask.
                if (ch != 'D' && ch != 'X' && ch != 'W' && ch != 'P' && ch != 'L') return null;
                // A change of letter closes the previous section, and the same letter after a C
                // starts a new one.
                if (ch != run) FlushRun();
                run = ch;
                if (ch == 'D') fixedText.Append(raw);
                runLen++;
                // After a point, each further character of the same run counts as a decimal.
                if (frac) runDecimals++;
            }
            FlushRun();
            if (template.Sections.Count == 0) return null;
            // PayloadLength is taken from the parsed sections, so a freshly parsed template passes
            // Build's length check.
            template.PayloadLength = template.FilledLength;
            // A check digit with 12 payload digits selects the default symbology, and with 7 the
            // seven-digit one. Anything else, including every mask without C, gets the fallback.
            template.Symbology = hasCheckDigit && template.PayloadLength == 12 ? Strings.DefaultSymbology()
                : hasCheckDigit && template.PayloadLength == 7 ? Strings.SevenDigitSymbology()
                : Strings.FallbackSymbology();

            if (!hasCheckDigit) template.Name += Strings.NoCheckDigitSuffix();
            return template;

            void FlushRun()
            {
                // Runs on a letter change, on C and at the end. With no open run it does nothing;
                // after adding a section it resets all run state so the next run starts clean.
                if (run == '\0') return;
                switch (run)
                {
                    case 'D':
                        template.Sections.Add(new BarcodeSection
                        { Type = BarcodeSectionType.Fixed, Value = fixedText.ToString(), Length = fixedText.Length });
                        break;
                    case 'X':
                        template.Sections.Add(new BarcodeSection { Type = BarcodeSectionType.ItemCode, Length = runLen });
                        break;
                    case 'W':
                        template.Sections.Add(new BarcodeSection
                        { Type = BarcodeSectionType.Weight, Length = runLen, Decimals = runDecimals });
                        break;
                    case 'P':
                        template.Sections.Add(new BarcodeSection
                        { Type = BarcodeSectionType.Price, Length = runLen, Decimals = runDecimals });
                        break;
                    case 'L':
                        template.Sections.Add(new BarcodeSection
                        { Type = BarcodeSectionType.Custom, Value = Strings.LookupSectionKey(), Length = runLen });
                        break;
                }
                fixedText.Clear();
                runLen = 0;
                runDecimals = 0;
                frac = false;
                run = '\0';
            }
        }

        /// <summary>Głęboka kopia przez JSON; przy nieudanej deserializacji szablon domyślny.</summary>
        public WeightBarcodeTemplate Copy()
        {
            // The JSON round trip gives a copy with its own Sections list; a null result from
            // deserialization yields the Default template instead.
            return JsonConvert.DeserializeObject<WeightBarcodeTemplate>(JsonConvert.SerializeObject(this)) ?? Default();
        }

        /// <summary>
        /// Domyślny szablon: stały prefiks 2 cyfry, kod towaru 5 cyfr, waga 5 cyfr
        /// (2 miejsca po przecinku).
        /// </summary>
        public static WeightBarcodeTemplate Default()
        {
            return new WeightBarcodeTemplate
            {
                Name = Strings.DefaultPresetName(),
                Sections =
                {
                    new BarcodeSection { Type = BarcodeSectionType.Fixed, Value = Strings.DefaultPresetPrefix(), Length = 2 },
                    new BarcodeSection { Type = BarcodeSectionType.ItemCode, Length = 5 },
                    new BarcodeSection { Type = BarcodeSectionType.Weight, Length = 5, Decimals = 2 }
                }
            };
        }

        /// <summary>Szablon w stylu Elicom: stały prefiks 3 cyfry z prefiksem alternatywnym,
        /// kod towaru 4 cyfry, waga 5 cyfr (3 miejsca po przecinku).</summary>
        public static WeightBarcodeTemplate ElicomStyle()
        {
            return new WeightBarcodeTemplate
            {
                Name = Strings.ElicomPresetName(),
                AlternatePrefix = Strings.ElicomAlternatePrefix(),
                Sections =
                {
                    new BarcodeSection { Type = BarcodeSectionType.Fixed, Value = Strings.ElicomPresetPrefix(), Length = 3 },
                    new BarcodeSection { Type = BarcodeSectionType.ItemCode, Length = 4 },
                    new BarcodeSection { Type = BarcodeSectionType.Weight, Length = 5, Decimals = 3 }
                }
            };
        }

        /// <summary>Długość sekcji suma.</summary>
        [JsonIgnore]
        public int FilledLength
        {
            get
            {
                // Build compares this sum with PayloadLength, and EmptyLength reports the
                // shortfall, never below zero.
                int total = 0;
                foreach (BarcodeSection section in Sections)
                    total += section.Length;
                return total;
            }
        }

        /// <summary>Brakująca długość do PayloadLength.</summary>
        [JsonIgnore]
        public int EmptyLength => Math.Max(0, PayloadLength - FilledLength);

        /// <summary>Buduje kod: sekcje wypełnione kodem towaru, wagą (gramy przeliczane na
        /// kilogramy), ceną, ilością i polami Custom, plus cyfra kontrolna. Zwraca null, gdy
        /// sekcje nie sumują się do PayloadLength. Przy alternateMode i ustawionym
        /// AlternatePrefix stały człon zastępowany jest prefiksem alternatywnym.
        /// customLookup zwraca wartość pola Custom według klucza sekcji (null = pole
        /// puste).</summary>
        [SuppressMessage("ReSharper", "ComplexConditionExpression")]
        public string? Build(double weightGrams, string? itemCode, double? price = null,
            int? quantity = null, bool alternateMode = false,
            Func<string, string?>? customLookup = null)
        {
            // An incomplete or overlong template yields null instead of a number of the wrong
            // length.
            if (FilledLength != PayloadLength) return null;

            StringBuilder sb = new StringBuilder();
            foreach (BarcodeSection section in Sections)
            {
                // Each arm yields a string that Fit then sizes. In alternate mode, a non-empty
                // AlternatePrefix replaces the Fixed value, with no length check here. Item codes
                // and lookup values pass through Digits, and a missing lookup value becomes empty
                // and ends up as zeros.
                string value = section.Type switch
                {
                    BarcodeSectionType.Fixed => alternateMode && !string.IsNullOrEmpty(AlternatePrefix)
                        ? AlternatePrefix! : section.Value ?? Strings.NoValue(),
                    BarcodeSectionType.ItemCode => Digits(itemCode ?? Strings.NoValue()),
                    BarcodeSectionType.Weight => Scaled(weightGrams / 1000.0, section.Decimals),
                    BarcodeSectionType.Price => Scaled(price ?? 0, section.Decimals),
                    BarcodeSectionType.Quantity => (quantity ?? 0).ToString(CultureInfo.InvariantCulture),
                    _ => Digits(customLookup?.Invoke(section.Value ?? Strings.NoValue()) ?? Strings.NoValue()),
                };
                // Fit makes each section contribute exactly its Length characters.
                sb.Append(Fit(value, section.Length, section.PadZeros));
            }

            string payload = sb.ToString();
            if (payload.Length != PayloadLength)
                return null;
            // The check digit makes the result PayloadLength + 1 digits, e.g. 13 for the 12-digit
            // presets.
            return payload + BarcodeService.Checksum(payload).ToString(CultureInfo.InvariantCulture);
        }

        private static string Scaled(double value, int decimals)
        {
            // Example: 1234.5 g with 2 decimals gives 1.2345 kg × 100 = 123.45, which rounds to
            // 123 and is padded by Fit to "00123". Math.Abs drops the sign of negative values.
            double factor = Math.Pow(10, decimals);
            return ((long)Math.Round(Math.Abs(value) * factor, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }

        private static string Digits(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in text)
            {
                if (char.IsDigit(ch)) sb.Append(ch);
            }
            return sb.ToString();
        }

        private static string Fit(string value, int length, bool padZeros)
        {
            // A long value keeps its rightmost digits and a short one is left-padded with '0': in
            // a 4-digit section "1234567" becomes "4567" and "12" becomes "0012".
            if (value.Length > length) return value.Substring(value.Length - length);
            if (!padZeros) return value.PadLeft(length, '0');
            return value.PadLeft(length, '0');
        }

        /// <summary>
        /// Static, so it is shared by all templates and not part of the JSON used by Copy.
        /// </summary>
        public static List<WeightBarcodeTemplate> FromSource = new List<WeightBarcodeTemplate>();
    }
}
