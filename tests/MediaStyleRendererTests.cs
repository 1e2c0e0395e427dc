/*
 * Checks the media manager wrappers on the paths that end without the native libraries: a null
 * manager counts as absent, and creating one gives null.
 */
using Ralleria.VOCALOID.VMM;
using Xunit;

namespace Tests
{
    // Media wrappers: the paths that end without the native libraries.
    public class MediaStyleRendererTests
    {
        [Fact]
        public void HasMediaManagerIsFalseForNull()
        {
            Assert.False(MediaManagerIF.HasMediaManager(null));
        }

        [Fact]
        public void CreateMediaManagerReturnsNullWhenTheEngineCannotLoad()
        {
            // result is passed by ref, so it must hold a value first; only the returned null is
            // checked, not what is written into result.
            VMMError result = VMMError.Unknown;
            Assert.Null(MediaManagerIF.CreateMediaManager("test", "sys", "user", ref result));
        }
    }
}
