using common3;
using Xunit;

namespace fcleaner.Tests
{
    public class GlobalsTests
    {
        [Fact]
        public void TextCRC32_GivesTheStandardCheckValue()
        {
            Assert.Equal(0xCBF43926u, C3Globals.TextCRC32("123456789"));
        }
    }
}
