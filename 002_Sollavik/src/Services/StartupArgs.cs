/*
 * Reads command-line options into static properties that the rest of the program can query after
 * startup. Parse must run before those properties are read. It does not reset anything, so a
 * second call overwrites scalar options and appends to Items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sollavik.Services;
public static class StartupArgs
{
    public static string? Source { get; private set; }
    public static string? DbPath { get; private set; }
    public static string? Template { get; private set; }
    public static int Copies { get; private set; } = 1;
    public static List<string> Items { get; } = new List<string>();
    /// <summary>
    /// Reports whether a source, a template or items were given. DbPath and Copies alone do not
    /// count.
    /// </summary>
    public static bool Any => Source != null || Items.Count > 0 || Template != null;

    public static void Parse(string[] args)
    {
        foreach (string raw in args ?? new string[0])
        {
            string arg = raw.Trim();
            // Accepts the prefixes "--", "/" or "-". Arguments without a prefix are ignored, as
            // are unknown keys.
            if (arg.StartsWith("--")) arg = arg.Substring(2);
            else if (arg.StartsWith("/") || arg.StartsWith("-")) arg = arg.Substring(1);
            else continue;
            int eq = arg.IndexOf('=');
            string key = (eq < 0 ? arg : arg.Substring(0, eq)).Trim().ToLowerInvariant();
            // Without "=", the value is an empty string, so a bare "--source" sets Source to ""
            // and makes Any true.
            string value = eq < 0 ? string.Empty : arg.Substring(eq + 1).Trim().Trim('"');
            switch (key)
            {
                case "source":
                    Source = value.ToLowerInvariant();
                    break;
                case "dbpath":
                    DbPath = value;
                    break;
                case "template":
                    Template = value;
                    break;
                case "copies":
                    int copies;
                    // Negative or non-numeric values leave the previous count. Larger values are
                    // capped, so "copies=1500" gives 999.
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out copies) && copies >= 0)
                        Copies = Math.Min(999, copies);
                    break;
                case "items":
                    // Splits on commas and semicolons, so "items=a; b,,c" adds a, b and c.
                    foreach (string piece in value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                        if (piece.Trim().Length > 0) Items.Add(piece.Trim());
                    break;
            }
        }
        if (Any)
            Logger.Log("Старт с параметри: source={0} dbpath={1} template={2} copies={3} items={4}", Source ?? "-", DbPath ?? "-", Template ?? "-", Copies, Items.Count);
    }
}
