/*
 * Checks that TextCRC32 gives the standard CRC-32 check value, and that LocalTimeFormat
 * upper-cases a culture's long time pattern.
 */
using System.Globalization;
using System.Reflection;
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

        [Fact]
        public void LocalTimeFormat_KeepsATwoLetterHourTokenAtTwoLetters()
        {
            FieldInfo ci = typeof(C3Globals).GetField("ci", BindingFlags.NonPublic | BindingFlags.Static);
            object old = ci.GetValue(null);
            // The private culture is swapped through reflection, and the finally block restores it
            // so other tests keep the real one.
            ci.SetValue(null, CultureInfo.InvariantCulture);    // 24-hour "HH:mm:ss"
            try
            {
                Assert.Equal("HH:MM:SS", C3Globals.LocalTimeFormat());
            }
            finally
            {
                ci.SetValue(null, old);
            }
        }
    }
}
