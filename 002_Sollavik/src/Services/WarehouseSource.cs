using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Sollavik.Models;

namespace Sollavik.Services;
/// <summary>
/// Reads label rows from the accounting program's warehouse database on SQL Server: the goods
/// (Goods: ID, Code, Barcode, Name, Measure and one column per price group) and the lines of
/// its operations (Operations: ID, OperType, DocumentNo, Date, GoodID, Quantity, PriceChanged).
/// A null connection uses the accounting program's own configuration on this computer; a null
/// timeoutSeconds keeps SqlClient's connect timeout.
/// </summary>
public sealed class WarehouseSource
{
    /// <summary>One kind of operation (delivery, sale...) by its code in Operations.OperType.</summary>
    public sealed class OperationTypeInfo
    {
        public int Code { get; set; }
        /// <summary>Null when the database names none; the window then shows Lang.Operation and the code.</summary>
        public string Name { get; set; }
    }

    /// <summary>The extra column that holds an item's barcode.</summary>
    public const string BarcodeColumn = "Баркод";

    /// <summary>The price columns of Goods, with the name shown for each group.</summary>
    public static IReadOnlyList<(string Column, string Label)> PriceGroups { get; } = new List<(string, string)>
    {
        ("Fiyatı", "Perakende"),
        ("ToptanFiyatı", "Toptan")
    };

    /// <summary>The Goods column whose value becomes the row's price, one of PriceGroups.</summary>
    public string PriceColumn { get; set; } = "";

    /// <summary>Every item of the goods list, one row each.</summary>
    public List<LabelRow> Load(MicroinvestConnection connection, int? timeoutSeconds)
    {
        var rows = new List<LabelRow>();
        using (SqlConnection con = Open(connection, timeoutSeconds))
        using (SqlCommand cmd = con.CreateCommand())
        {
            cmd.CommandText = "SELECT g.Code, g.Barcode, g.Name, g.Measure, " + PriceSql() + " AS Price FROM Goods g ORDER BY g.Name";
            using (SqlDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    LabelRow row = ReadRow(r);
                    if (!row.IsEmpty())
                        rows.Add(row);
                }
            }
        }
        Logger.Log("Заредени {0} артикула от склада.", rows.Count);
        return rows;
    }

    /// <summary>
    /// The lines of the operations the query selects. Without PerLine the lines of one item are
    /// merged into one row and their quantities added up.
    /// </summary>
    public List<LabelRow> LoadOperations(WarehouseQuery query, MicroinvestConnection connection, int? timeoutSeconds)
    {
        var rows = new List<LabelRow>();
        var byGood = new Dictionary<long, (LabelRow Row, decimal Quantity)>();
        using (SqlConnection con = Open(connection, timeoutSeconds))
        using (SqlCommand cmd = OperationsCommand(query, DateTime.Today))
        {
            cmd.Connection = con;
            using (SqlDataReader r = cmd.ExecuteReader())
            {
                int ordGood = r.GetOrdinal("GoodID");
                int ordQuantity = r.GetOrdinal("Quantity");
                while (r.Read())
                {
                    long good = Convert.ToInt64(r.GetValue(ordGood), CultureInfo.InvariantCulture);
                    decimal quantity = r.IsDBNull(ordQuantity) ? 0 : Convert.ToDecimal(r.GetValue(ordQuantity), CultureInfo.InvariantCulture);
                    if (!query.PerLine && byGood.TryGetValue(good, out var seen))
                    {
                        byGood[good] = (seen.Row, seen.Quantity + quantity);
                        continue;
                    }
                    LabelRow row = ReadRow(r);
                    if (row.IsEmpty())
                        continue;
                    rows.Add(row);
                    if (query.PerLine)
                        SetQuantity(row, quantity, query.CopiesFromQuantity);
                    else
                        byGood[good] = (row, quantity);
                }
            }
        }
        foreach (var merged in byGood.Values)
            SetQuantity(merged.Row, merged.Quantity, query.CopiesFromQuantity);
        Logger.Log("Заредени {0} реда от операциите на склада.", rows.Count);
        return rows;
    }

    /// <summary>The operation types found in Operations, each once, by code.</summary>
    public static List<OperationTypeInfo> LoadOperationTypes(MicroinvestConnection connection, int? timeoutSeconds)
    {
        var types = new List<OperationTypeInfo>();
        using (SqlConnection con = Open(connection, timeoutSeconds))
        using (SqlCommand cmd = OperationTypesCommand())
        {
            cmd.Connection = con;
            using (SqlDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                    types.Add(new OperationTypeInfo { Code = Convert.ToInt32(r.GetValue(0), CultureInfo.InvariantCulture) });
            }
        }
        return types;
    }

    public static SqlCommand OperationTypesCommand()
    {
        return new SqlCommand("SELECT DISTINCT o.OperType FROM Operations o WHERE o.OperType IS NOT NULL ORDER BY o.OperType");
    }

    /// <summary>
    /// Opens the connection and reads the server version and the number of goods; an unreachable
    /// server or a database without Goods throws.
    /// </summary>
    public string TestConnection(MicroinvestConnection connection, int? timeoutSeconds)
    {
        connection ??= MicroinvestConnection.Local();
        using (SqlConnection con = Open(connection, timeoutSeconds))
        using (SqlCommand cmd = con.CreateCommand())
        {
            cmd.CommandText = "SELECT COUNT(*) FROM Goods";
            int goods = Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
            return connection.Describe() + "\nSQL Server " + con.ServerVersion + "\nАртикули: " + goods;
        }
    }

    /// <summary>
    /// Builds the SELECT over Operations: every value (operation types, the period from Resolve,
    /// document number) goes in as a parameter. No operation types means every type.
    /// </summary>
    public SqlCommand OperationsCommand(WarehouseQuery query, DateTime today)
    {
        var cmd = new SqlCommand();
        var where = new List<string>();
        List<int> types = query.OperTypes ?? new List<int>();
        if (types.Count > 0)
        {
            var names = new List<string>();
            for (int i = 0; i < types.Count; i++)
            {
                names.Add("@t" + i);
                cmd.Parameters.AddWithValue("@t" + i, types[i]);
            }
            where.Add("o.OperType IN (" + string.Join(", ", names) + ")");
        }
        query.Resolve(today, out DateTime? from, out DateTime? toExclusive);
        if (from.HasValue)
        {
            where.Add("o.Date >= @from");
            cmd.Parameters.AddWithValue("@from", from.Value);
        }
        if (toExclusive.HasValue)
        {
            where.Add("o.Date < @to");
            cmd.Parameters.AddWithValue("@to", toExclusive.Value);
        }
        string document = (query.DocumentNo ?? "").Trim();
        if (document.Length > 0)
        {
            where.Add("o.DocumentNo = @doc");
            cmd.Parameters.AddWithValue("@doc", document);
        }
        if (query.OnlyChangedPrice)
            where.Add("o.PriceChanged = 1");
        cmd.CommandText = "SELECT o.GoodID, o.Quantity, g.Code, g.Barcode, g.Name, g.Measure, " + PriceSql() + " AS Price"
            + " FROM Operations o JOIN Goods g ON g.ID = o.GoodID"
            + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "")
            + " ORDER BY o.Date, o.ID";
        return cmd;
    }

    /// <summary>
    /// The price column as a quoted name. It can come from a saved template, so only the columns
    /// of PriceGroups are taken; any other name reads the first group, the one the window then
    /// shows.
    /// </summary>
    private string PriceSql()
    {
        string column = PriceGroups.Any(g => g.Column == PriceColumn) ? PriceColumn : PriceGroups[0].Column;
        return "g.[" + column + "]";
    }

    private static SqlConnection Open(MicroinvestConnection connection, int? timeoutSeconds)
    {
        connection ??= MicroinvestConnection.Local();
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = connection.Server,
            InitialCatalog = connection.Database,
            ApplicationName = "Sollavik"
        };
        if (connection.Username.Length == 0)
        {
            builder.IntegratedSecurity = true;
        }
        else
        {
            builder.UserID = connection.Username;
            builder.Password = connection.Password;
        }
        if (timeoutSeconds.HasValue)
            builder.ConnectTimeout = timeoutSeconds.Value;
        var con = new SqlConnection(builder.ConnectionString);
        try
        {
            con.Open();
        }
        catch
        {
            con.Dispose();
            throw;
        }
        return con;
    }

    private static LabelRow ReadRow(SqlDataReader r)
    {
        var row = new LabelRow
        {
            Name = Field(r, "Name"),
            Unit = Field(r, "Measure"),
            Price = r["Price"] is DBNull ? "" : Convert.ToDecimal(r["Price"], CultureInfo.InvariantCulture).ToString("0.00", CultureInfo.InvariantCulture)
        };
        string code = Field(r, "Code");
        string barcode = Field(r, "Barcode");
        if (code.Length > 0)
            row.Extras["Код"] = code;
        if (barcode.Length > 0)
            row.Extras[BarcodeColumn] = barcode;
        return row;
    }

    /// <summary>
    /// Quantities above zero give as many copies, rounded up; with CopiesFromQuantity off, or
    /// no quantity, the row keeps its one copy.
    /// </summary>
    private static void SetQuantity(LabelRow row, decimal quantity, bool copiesFromQuantity)
    {
        row.Extras["Количество"] = quantity.ToString("0.###", CultureInfo.InvariantCulture);
        if (copiesFromQuantity && quantity > 0)
            row.Copies = (int)Math.Ceiling(quantity);
    }

    private static string Field(SqlDataReader r, string column)
    {
        object value = r[column];
        return value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
    }
}
