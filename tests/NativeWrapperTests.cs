/*
 * Checks that the DSE and database manager wrappers turn away null arguments: creating a DSE
 * manager without a database gives null, and both has-manager checks give false for null.
 */
using Ralleria.VOCALOID.DSE;
using Ralleria.VOCALOID.VDM;
using Xunit;

namespace Tests
{
    // Null arguments are turned away before any call into the native libraries.
    public class NativeWrapperTests
    {
        [Fact]
        public void DSECreateManagerWithoutDatabaseReturnsNull()
        {
            Assert.Null(DSEManagerIF.CreateManager(null));
        }

        [Fact]
        public void DSEHasManagerIsFalseForNull()
        {
            Assert.False(DSEManagerIF.HasManager(null));
        }

        [Fact]
        public void HasDatabaseManagerIsFalseForNull()
        {
            Assert.False(DatabaseManagerIF.HasDatabaseManager(null));
        }
    }
}
