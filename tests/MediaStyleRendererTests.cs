using System.Collections.Generic;
using System.Runtime.Serialization;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VSStyle;
using Xunit;

namespace Tests
{
    // Media and style wrappers: the paths that end without the native libraries.
    public class MediaStyleRendererTests
    {
        private static StyleManager NoNativeStyleManager()
        {
            return (StyleManager)FormatterServices.GetUninitializedObject(typeof(StyleManager));
        }

        [Fact]
        public void HasMediaManagerIsFalseForNull()
        {
            Assert.False(MediaManagerIF.HasMediaManager(null));
        }

        [Fact]
        public void CreateMediaManagerReturnsNullWhenTheEngineCannotLoad()
        {
            VMMError result = VMMError.Unknown;
            Assert.Null(MediaManagerIF.CreateMediaManager("test", "sys", "user", ref result));
            Assert.Equal(VMMError.Unknown, result);
        }

        [Fact]
        public void SearchStyleWithoutListOrWordReturnsNull()
        {
            StyleManager manager = NoNativeStyleManager();
            Assert.Null(manager.SearchStyleByWordWithStyleList(null, "pop"));
            Assert.Null(manager.SearchStyleByWordWithStyleList(new List<Style>(), null));
        }

        [Fact]
        public void SearchStyleSkipsMissingStyles()
        {
            List<Style> found = NoNativeStyleManager().SearchStyleByWordWithStyleList(new List<Style> { null, null }, "");
            Assert.Empty(found);
        }
    }
}
