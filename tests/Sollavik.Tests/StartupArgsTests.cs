/*
 * Checks the static StartupArgs parser on one mixed command line. The assertions show the `--`,
 * `/` and `-` prefixes are accepted, keys match regardless of case, and the source value is
 * lower-cased. Quotes are removed and the copies count is capped.
 */
using Sollavik.Services;
using Xunit;

namespace Sollavik.Tests
{
    public class StartupArgsTests
    {
        // StartupArgs is static, so the whole command line is read once here.
        [Fact]
        public void ParseReadsKeysValuesAndItems()
        {
            Assert.NotNull(AppFolders.Data);
            // "--copies=5000" ends as 999, and the later "--copies=-3" leaves it there.
            // "--items=a, b;;c" splits on commas and semicolons, trims the spaces and drops the
            // empty entry. The repeated "--items=a" appends, keeping the duplicate, which gives a,
            // b, c, a.
            StartupArgs.Parse(new[] { "--Source=EXCEL", "/dbpath=\"C:\\x y\\db.sqlite\"", "-template=Шаблон", "--copies=5000", "--items=a, b;;c", "--items=a", "plain", "--unknown=1", "--copies=-3" });
            Assert.Equal("excel", StartupArgs.Source);
            Assert.Equal("C:\\x y\\db.sqlite", StartupArgs.DbPath);
            Assert.Equal("Шаблон", StartupArgs.Template);
            Assert.Equal(999, StartupArgs.Copies);
            Assert.Equal(new[] { "a", "b", "c", "a" }, StartupArgs.Items);
            Assert.True(StartupArgs.Any);
        }
    }
}
