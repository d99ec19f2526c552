/*
 * Tests the warehouse source, which reads the accounting program's SQL Server database, using only
 * what works without that server. A null connection with no local configuration must raise a
 * configuration error. Describe must keep the password out of its text, and connecting to a closed
 * port must fail within a bounded time. The SQL built by OperationsCommand and
 * OperationTypesCommand is inspected directly, without being run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Sollavik.Models;
using Sollavik.Services;
using Xunit;

namespace Sollavik.Tests
{
    // The accounting program's SQL Server can't run here: these tests cover what runs without it.
    public class WarehouseTests
    {
        [Fact]
        public void NullConnectionWithoutLocalConfigurationRaisesConfigException()
        {
            Assert.NotNull(AppFolders.Data);
            // There must be no local configuration file here, or the null connection would read it
            // instead of failing.
            Assert.False(File.Exists(MicroinvestConnection.LocalConfigPath));
            var source = new WarehouseSource();
            // Load and TestConnection fail the same way, and the message names the configuration
            // path the user would need.
            var load = Assert.Throws<MicroinvestConfigException>(() => source.Load(null, 1));
            Assert.Contains(MicroinvestConnection.LocalConfigPath, load.Message);
            var test = Assert.Throws<MicroinvestConfigException>(() => source.TestConnection(null, 1));
            Assert.Equal(load.Message, test.Message);
        }

        [Fact]
        public void DescribeNamesServerAndDatabaseButNeverThePassword()
        {
            var connection = new MicroinvestConnection { Server = @"SHOP\SQLEXPRESS", Database = "Warehouse", Username = "sa", Password = "p4ss-w0rd" };
            string text = connection.Describe();
            Assert.Contains(@"SHOP\SQLEXPRESS", text);
            Assert.Contains("Warehouse", text);
            Assert.DoesNotContain("p4ss-w0rd", text);
        }

        [Fact]
        public void TestConnectionToAMissingServerReportsTheFailure()
        {
            Assert.NotNull(AppFolders.Data);
            // A port that was just free: nothing listens there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener frees the port, so the connection attempt below finds nothing
            // there.
            listener.Stop();
            var connection = new MicroinvestConnection { Server = "127.0.0.1," + port, Database = "Warehouse", Username = "sa", Password = "x" };
            var watch = Stopwatch.StartNew();
            // ThrowsAny accepts SqlException or any subclass. The 30-second bound checks that the
            // failure comes back promptly rather than hanging.
            var ex = Assert.ThrowsAny<SqlException>(() => new WarehouseSource().TestConnection(connection, 2));
            Assert.False(string.IsNullOrWhiteSpace(ex.Message));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
        }

        [Fact]
        public void OperationsCommandTakesEveryValueAsAParameter()
        {
            // With today at 10 March 15:30 and Days = 3, @from is 8 March and @to is 11 March,
            // both at midnight with the time dropped.
            var today = new DateTime(2024, 3, 10, 15, 30, 0);
            var query = new WarehouseQuery
            {
                OperTypes = new List<int> { 1, 3 },
                Period = PeriodKind.LastDays,
                Days = 3,
                DocumentNo = " 0000042'; DROP TABLE Goods;-- ",
                OnlyChangedPrice = true
            };
            // A known price group column with non-ASCII letters appears in brackets as
            // g.[ToptanFiyatı].
            var source = new WarehouseSource { PriceColumn = "ToptanFiyatı" };
            using (SqlCommand cmd = source.OperationsCommand(query, today))
            {
                // Each operation type gets its own numbered parameter, so the list is never
                // written into the SQL.
                Assert.Contains("o.OperType IN (@t0, @t1)", cmd.CommandText);
                Assert.Contains("o.PriceChanged = 1", cmd.CommandText);
                Assert.Contains("g.[ToptanFiyatı]", cmd.CommandText);
                Assert.DoesNotContain("DROP", cmd.CommandText);
                Assert.Equal(new object[] { 1, 3 }, new[] { cmd.Parameters["@t0"].Value, cmd.Parameters["@t1"].Value });
                Assert.Equal(new DateTime(2024, 3, 8), cmd.Parameters["@from"].Value);
                Assert.Equal(new DateTime(2024, 3, 11), cmd.Parameters["@to"].Value);
                Assert.Equal("0000042'; DROP TABLE Goods;--", cmd.Parameters["@doc"].Value);
            }

            // No types, an open range start, no document: those conditions drop out. An unknown
            // price column (from an old template) reads the first group, as the window shows it.
            query = new WarehouseQuery { OperTypes = new List<int>(), Period = PeriodKind.Range, To = new DateTime(2024, 3, 5) };
            // This column name is not one of the groups, so the first group's column is used and
            // the injected text never appears.
            source.PriceColumn = "Fiyat; DROP TABLE Goods";
            using (SqlCommand cmd = source.OperationsCommand(query, today))
            {
                Assert.DoesNotContain("OperType", cmd.CommandText);
                Assert.DoesNotContain("@from", cmd.CommandText);
                Assert.DoesNotContain("@doc", cmd.CommandText);
                Assert.DoesNotContain("PriceChanged", cmd.CommandText);
                Assert.Contains("g.[" + WarehouseSource.PriceGroups[0].Column + "]", cmd.CommandText);
                Assert.DoesNotContain("DROP", cmd.CommandText);
                Assert.Equal(new DateTime(2024, 3, 6), cmd.Parameters["@to"].Value);
                // Only @to is left; the type, start, document and price-change conditions add no
                // parameters.
                Assert.Equal(1, cmd.Parameters.Count);
            }
            // The settings' default price column is one of the groups the window lists.
            Assert.Contains(new AppSettings().WarehousePriceColumn, WarehouseSource.PriceGroups.Select(g => g.Column));

            // The operation types the warehouse tab lists: each type once, no values.
            using (SqlCommand cmd = WarehouseSource.OperationTypesCommand())
            {
                // The query text is fixed and takes no parameters.
                Assert.Equal("SELECT DISTINCT o.OperType FROM Operations o WHERE o.OperType IS NOT NULL ORDER BY o.OperType", cmd.CommandText);
                Assert.Empty(cmd.Parameters);
            }
        }
    }
}
