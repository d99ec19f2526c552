/*
 * These tests call model and service code directly and compare the results with expected values.
 * They cover the expression engine and field references, row filters, warehouse periods, sheet
 * layout maths, weight barcodes, conditional styles, LabelRow text and styled segments, template
 * packages and the built-in presets. Only TemplatePackageTests touches the disk, with a GUID-named
 * temporary folder per instance. The preset test also reads the image files that the presets point
 * to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sollavik.Models;
using Sollavik.Services;
using Xunit;

namespace Sollavik.Tests
{
    public class ExpressionTests
    {
        [Fact]
        public void ExpressionsAndFieldReferences()
        {
            // The price and weight use decimal commas, so the expressions must read "12,5" as
            // 12.5.
            var row = new LabelRow { Name = "сыр", Price = "12,5", Weight = "0,5" };
            row.Extras["Сорт"] = "высший";
            var tmpl = new TemplateSettings();
            var price = new FieldSettings { Id = "P", Label = "Цена", Expression = "{price}*2" };
            // The expression combines the raw name, another field's result referenced by its label
            // through "@", and an Extras column by its header. The parts are joined with "&".
            var line = new FieldSettings { Id = "L", Label = "Строка", Expression = "UPPER({name_raw}) & \" \" & {@Цена} & \" / \" & {Сорт}" };
            tmpl.Fields.AddRange(new[] { price, line });
            var fx = new FieldExpressions(row, tmpl);
            // 12,5 × 2 gives 25, formatted by the current culture. UPPER turns the raw name to
            // capitals.
            Assert.Equal("СЫР " + 25.ToString() + " / высший", fx.TextOf(line));
            Assert.True(fx.Test("{price} > 10"));
            Assert.False(fx.Test("{price} > 20"));
            // IF arguments are separated by semicolons. The reference resolves to "", so the
            // comparison with "" is true and the result is "нет".
            Assert.Equal("нет", ExpressionEngine.Evaluate("IF({x} = \"\"; \"нет\"; \"да\")", _ => ""));

            // A bad expression gives empty text and an error, and so does a cycle.
            Assert.Equal("", ExpressionEngine.Evaluate("Вес*1000", _ => "1", out var error));
            // A bare word without braces is an error, so the result is empty and error is set.
            Assert.NotNull(error);
            // An empty operand, or a division by zero, empties the rest of its chain without an error.
            Assert.Equal("", ExpressionEngine.Evaluate("{x}+1+2", _ => "", out error));
            Assert.Null(error);
            // The value "0" makes 1/{x} a division by zero, which empties the whole bracketed
            // chain.
            Assert.Equal("", ExpressionEngine.Evaluate("(1/{x}*2)", _ => "0", out error));
            Assert.Null(error);
            // A refers to B by label and B refers back to A.
            var a = new FieldSettings { Id = "A", Label = "A", Expression = "{@B}" };
            var b = new FieldSettings { Id = "B", Label = "B", Expression = "{@A}" };
            var cyc = new TemplateSettings { Fields = new List<FieldSettings> { a, b } };
            // Evaluating either field of a cycle yields empty text instead of recursing forever.
            Assert.Equal("", new FieldExpressions(row, cyc).TextOf(a));
            // FindCycle names the loop as a path that returns to its starting label.
            Assert.Equal("A → B → A", FieldExpressions.FindCycle(cyc));
        }

        [Fact]
        public void PresetExpressionsEvaluate()
        {
            var row = new LabelRow { Name = "x" };
            row.Extras["Вес"] = "0.5";
            // The weight field of this preset turns the Extras value "0.5" into "500", and
            // LastError stays null.
            var wellaza = TemplateSettings.TemplateWellaza();
            var weight = wellaza.GetField(WellazaFieldNames.Weight);
            var fx = new FieldExpressions(row, wellaza);
            Assert.Equal("500", fx.TextOf(weight));
            Assert.Null(fx.LastError);
        }
    }

    public class RuleTests
    {
        private static LabelRow Row(string name, string price, string sort)
        {
            var r = new LabelRow { Name = name, Price = price };
            // A null sort leaves the key out of Extras entirely, which the Empty filter must also
            // treat as empty.
            if (sort != null) r.Extras["Сорт"] = sort;
            return r;
        }

        [Fact]
        public void RowFilterOperators()
        {
            var rows = new[] { Row("Хлеб", "1,5", "первый"), Row("Сыр", "12", null), Row("Мёд", "abc", "Высший") };
            // Each call applies a single clause to the same three rows and returns the surviving
            // names in their original order.
            List<string> Names(FilterClause c) => RowFilter.Apply(rows, new[] { c }).Select(r => r.Name).ToList();
            // In compares without regard to case, so "ПЕРВЫЙ" matches "первый" and "высший"
            // matches "Высший".
            Assert.Equal(new[] { "Хлеб", "Мёд" }, Names(new FilterClause { Column = "Сорт", Op = FilterOp.In, Values = { "высший", "ПЕРВЫЙ" } }));
            // Contains matches a substring, here inside "Высший".
            Assert.Equal(new[] { "Мёд" }, Names(new FilterClause { Column = "Сорт", Op = FilterOp.Contains, Text = "сш" }));
            // Between reads "1,5" as 1.5, which lies from 1 to 10. The price 12 is outside, and
            // "abc" is not a number and is dropped.
            Assert.Equal(new[] { "Хлеб" }, Names(new FilterClause { Column = RowFilter.PriceColumn, Op = FilterOp.Between, From = "1", To = "10" }));
            // Empty matches the row that has no "Сорт" key at all.
            Assert.Equal(new[] { "Сыр" }, Names(new FilterClause { Column = "Сорт", Op = FilterOp.Empty }));
            Assert.Equal(new[] { "Хлеб", "Мёд" }, Names(new FilterClause { Column = "Сорт", Op = FilterOp.NotEmpty }));
            // An In clause with no values keeps every row instead of filtering them all out.
            Assert.Equal(3, Names(new FilterClause { Column = "Сорт", Op = FilterOp.In }).Count);
        }

        [Fact]
        public void WarehousePeriodsResolveToDayBounds()
        {
            // The time of day must not leak into the bounds: every result below starts at
            // midnight.
            var today = new DateTime(2026, 3, 10, 15, 30, 0);
            var q = new WarehouseQuery();
            // The default period resolves to today's midnight and the next midnight, a half-open
            // day.
            q.Resolve(today, out var from, out var to);
            Assert.Equal((new DateTime(2026, 3, 10), new DateTime(2026, 3, 11)), (from.Value, to.Value));
            q.Period = PeriodKind.Yesterday;
            q.Resolve(today, out from, out to);
            Assert.Equal((new DateTime(2026, 3, 9), new DateTime(2026, 3, 10)), (from.Value, to.Value));
            // LastDays starts six days before today's midnight, so the window spans seven days
            // including today.
            q.Period = PeriodKind.LastDays;
            q.Resolve(today, out from, out to);
            Assert.Equal(new DateTime(2026, 3, 4), from);
            // For Range, From is kept as given and To stays null when it is unset.
            q.Period = PeriodKind.Range;
            q.From = new DateTime(2026, 1, 1);
            q.Resolve(today, out from, out to);
            Assert.Equal(new DateTime(2026, 1, 1), from);
            Assert.Null(to);
        }

        [Fact]
        public void SheetCellsAndSheetCount()
        {
            // On the default A4 sheet of 210 × 297 mm, 200 mm of usable width gives 4 columns of
            // 50 mm. 277 mm of usable height gives 7 rows of 35 mm, so there are 28 cells.
            var s = new SheetSettings { MarginLeftMm = 5, MarginRightMm = 5, MarginTopMm = 10, MarginBottomMm = 10, GapXMm = 0, GapYMm = 0, StartCell = 5 };
            var cells = SheetLayout.Cells(s, 50, 35);
            Assert.Equal(4 * 7, cells.Count);
            // Row-major order puts cell 1 beside cell 0, at 5 + 50 = 55 mm.
            Assert.Equal((55.0, 10.0, 0, 1), (cells[1].XMm, cells[1].YMm, cells[1].Row, cells[1].Col));
            // The first sheet loses the cells before StartCell. The remaining 60 labels then need
            // a second full sheet of 28 and part of a third.
            Assert.Equal(3, SheetLayout.SheetCount(s, 50, 35, 60));
            s.FillOrder = SheetFillOrder.ColumnMajor;
            // Column-major order puts cell 1 under cell 0, at 10 + 35 = 45 mm.
            Assert.Equal((5.0, 45.0), (SheetLayout.Cells(s, 50, 35)[1].XMm, SheetLayout.Cells(s, 50, 35)[1].YMm));
        }

        [Fact]
        public void WeightBarcodeBuildsWithCheckDigit()
        {
            // The default template builds 13 digits from the code and the weight, ending with the
            // check digit.
            Assert.Equal("2100042001237", WeightBarcodeTemplate.Default().Build(1234, "42"));
            var mask = WeightBarcodeTemplate.FromMask("20XXXXXWW.WWWC");
            Assert.Equal("EAN_13", mask.Symbology);
            // The mask yields the 12 digits "200004201234", and Build appends Checksum of them.
            Assert.Equal("200004201234" + BarcodeService.Checksum("200004201234"), mask.Build(1234, "42"));
            // A mask containing characters it does not know gives null instead of a template.
            Assert.Null(WeightBarcodeTemplate.FromMask("20QQ"));
            // For "400638133393", the odd positions sum to 20 and the even positions to 23, so 20
            // + 3 × 23 = 89 and the check is (10 − 9) mod 10 = 1.
            Assert.Equal(1, BarcodeService.Checksum("400638133393"));
        }

        [Fact]
        public void ConditionalStyleMatchesAndDescribes()
        {
            var rule = new ConditionalStyle { When = "{price} > 10", Bold = true, Color = "#DC2626", FontSize = 12.5f };
            var tmpl = new TemplateSettings();
            Assert.True(new FieldExpressions(new LabelRow { Price = "12" }, tmpl).Test(rule.When));
            Assert.False(new FieldExpressions(new LabelRow { Price = "9" }, tmpl).Test(rule.When));
            // Describe lists the colour by name, then bold, then the size, formatted by the
            // current culture.
            Assert.Equal("цвет: Красный, жирный, размер " + 12.5f, rule.Describe());
            // A rule that changes nothing describes itself as "без изменений".
            Assert.Equal("без изменений", new ConditionalStyle().Describe());
        }
    }

    public class LabelRowTests
    {
        [Fact]
        public void FieldTextNormalizesAndDates()
        {
            // The template's ShelfLifeDays of 5 feeds the shelf-life binding below.
            var tmpl = new TemplateSettings { ShelfLifeDays = 5 };
            var row = new LabelRow { Name = "хлеб", Weight = "0,5", Unit = "Штук.", ProductionDate = "01.03.2026 г.", Storage = "при +4" };
            Assert.Equal("ХЛЕБ", row.GetFieldText(L.BINDING_NAME_ID, tmpl));
            // Weight "0,5" is shown as 500 g, with the unit for the plain binding and without it
            // for the grams binding.
            Assert.Equal("500 г", row.GetFieldText(L.BINDING_WEIGHT_ID, tmpl));
            Assert.Equal("500", row.GetFieldText(L.BINDING_WEIGHT_GR_ID, tmpl));
            // A value that already carries its unit is returned unchanged.
            Assert.Equal("5 г", LabelRow.NormalizeWeight("5 г"));
            // "Штук." is normalised to "шт".
            Assert.Equal("шт", row.GetFieldText(L.BINDING_UNIT_ID, tmpl));
            // The shelf-life date is the production date plus the template's five days. The "г."
            // after the date does not stop it being parsed.
            Assert.Equal("06.03.2026", row.GetFieldText(L.BINDING_SHELF_LIFE_ID, tmpl));
            // The batch is built from the production date as two-digit year, month and day, after
            // a label prefix.
            Assert.Equal("Партия: 260301", row.GetFieldText(L.BINDING_BATCH_ID, tmpl));
            Assert.Equal("Условия хранения: при +4", row.GetFieldText(L.BINDING_STORAGE_ID, tmpl));
            // A row with only a production date reports exactly one problem, the missing name.
            Assert.Equal(new[] { "Не указано наименование." }.Length, new LabelRow { ProductionDate = "01.03.2026" }.Validate(tmpl).Count);
            // A day that does not exist in its month is reported with the text as written.
            Assert.Contains("Дата изготовления «31.02.2026» не распознана.", new LabelRow { Name = "x", ProductionDate = "31.02.2026" }.Validate(tmpl));
        }

        [Fact]
        public void SegmentsCarryStylesAndAllergens()
        {
            var tmpl = new TemplateSettings();
            // The composition gets its label prefix and a lower-case first letter. The "[al]"
            // marker makes the next word a separate bold, underlined segment, and the closing "."
            // is its own segment.
            var segs = new LabelRow { Composition = "Мука, [al]молоко ; соль." }.GetFieldSegments(L.BINDING_COMPOSITION_ID, tmpl);
            Assert.Equal("Состав: мука, ", segs[0].Text);
            Assert.True(segs[1].Bold && segs[1].Underline);
            Assert.Equal("молоко", segs[1].Text);
            Assert.Equal(".", segs.Last().Text);

            // "**" marks bold, "*" italic and "~~" strike. The lone "_" has no closing mark, so "
            // _x" stays plain text.
            var styled = LabelRow.ParseStyled("**Новинка** *акция* ~~старое~~ _x", tmpl);
            Assert.Equal(new[] { "Новинка", " ", "акция", " ", "старое", " _x" }, styled.Select(s => s.Text));
            Assert.True(styled[0].Bold && styled[2].Italic && styled[4].Strike && !styled[5].HasStyle);

            // UppercaseAll applies to static text as well as bound values.
            var field = new FieldSettings { Id = "s", FieldType = FieldType.StaticText, StaticText = "цена", UppercaseAll = true };
            Assert.Equal("ЦЕНА", new LabelRow().GetFieldSegments(field, tmpl).Single().Text);
        }
    }

    public class TemplatePackageTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sollavik-pkg-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Reading AppFolders.Data makes sure the data folder exists before any package code runs.
        /// </summary>
        public TemplatePackageTests() { Directory.CreateDirectory(_dir); Assert.NotNull(AppFolders.Data); }

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ExportThenImportCarriesImages()
        {
            var logo = Path.Combine(_dir, "logo.png");
            File.WriteAllBytes(logo, new byte[] { 1, 2, 3 });
            var t = TemplateSettings.TemplateC();
            t.Fields.Add(new FieldSettings { Id = "img", FieldType = FieldType.Image, ImagePath = logo });
            var pkg = Path.Combine(_dir, "t.etpk");
            // Export must not rewrite the template it is given, so the field still points to the
            // original logo.
            TemplatePackage.Export(t, "Мой", 3, pkg);
            Assert.Equal(logo, t.Fields.Last().ImagePath);

            var images = Path.Combine(_dir, "images");
            // Import copies each packaged image into the given folder under the given prefix and
            // points the field to the copy.
            var back = TemplatePackage.Import(pkg, images, "p_", out var meta);
            // The package metadata carries the name, revision and the exporting application's
            // version.
            Assert.Equal(("Мой", 3, UpdateService.CurrentVersion), (meta.Name, meta.Version, meta.App));
            Assert.Equal(("Мой", 3, t.Fields.Count), (back.Name, back.PresetRevision, back.Fields.Count));
            Assert.Equal(Path.Combine(images, "p_logo.png"), back.Fields.Last().ImagePath);
            // The copied image keeps its bytes exactly.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(back.Fields.Last().ImagePath));
        }

        [Fact]
        public void PresetsBuildFreshStampedTemplates()
        {
            // Each preset builds a template stamped with its own name and revision, and a second
            // Build returns a new object.
            foreach (var p in TemplatePresets.All)
            {
                var t = TemplatePresets.Build(p.Name);
                Assert.Equal((p.Name, p.Revision), (t.Name, t.PresetRevision));
                Assert.NotSame(t, TemplatePresets.Build(p.Name));
            }
            var galroza = TemplatePresets.Build("EanLabelA8White_piecemark");
            // The preset's care image must exist on disk after Build.
            Assert.True(File.Exists(galroza.GetField(GalrozaFieldNames.CareIron).ImagePath));
            var textile = new FieldExpressions(new LabelRow { Name = "Риза", Composition = "памук" }, galroza);
            // The composition field's expression includes the row's composition text.
            Assert.Contains("памук", textile.TextOf(galroza.GetField(GalrozaFieldNames.Composition)));
            Assert.True(File.Exists(TemplatePresets.Build("EanLabelA8Mirenix").GetField("Logo").ImagePath));
            // An unknown preset name gives null instead of throwing.
            Assert.Null(TemplatePresets.Build("нет такого"));
        }
    }
}
