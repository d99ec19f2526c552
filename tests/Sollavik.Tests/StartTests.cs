using System;
using Sollavik.Services;
using Xunit;

namespace Sollavik.Tests
{
    /// <summary>What the window's start calls outside WPF.</summary>
    public class StartTests
    {
        /// <summary>
        /// Without the hidden keys the trial record can't be written, so reading the status throws;
        /// the window then keeps no status and refuses print and export.
        /// </summary>
        [Fact]
        public void LicenceStatusCannotBeReadWithoutTheHiddenKeys()
        {
            Assert.NotNull(AppFolders.Data);
            Assert.ThrowsAny<Exception>(() => new LicenseService().GetStatus());
            Assert.False(new LicenseService().IncrementPrintCount(1));
        }
    }
}
