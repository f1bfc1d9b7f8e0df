/*
 * Each test builds a project over a source text, sets one cleaning rule and compares the cleaned
 * output that Run returns, or the result message and side files, with the expected text.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace fcleaner.Tests
{
    // The cleaning rules that CLProject.Run applies
    public class CleaningTests : TempFolder
    {
        /// <summary>
        /// Same input for every mode. FIRST_BIG turns "wORLD" into "WORLD", while PHRASE_BIG
        /// capitalizes only sentence starts and keeps the rest as it was.
        /// </summary>
        [Theory]
        [InlineData(CapitalizationMode.CM_NONE, "hello wORLD. bye now")]
        [InlineData(CapitalizationMode.CM_ALL_BIG, "HELLO WORLD. BYE NOW")]
        [InlineData(CapitalizationMode.CM_ALL_SMALL, "hello world. bye now")]
        [InlineData(CapitalizationMode.CM_FIRST_BIG, "Hello WORLD. Bye Now")]
        [InlineData(CapitalizationMode.CM_PHRASE_BIG, "Hello wORLD. Bye now")]
        public void CapitalizationModes(CapitalizationMode mode, string expected)
        {
            CLProject prj = Project("C\r\nhello wORLD. bye now\r\n");
            prj.CapMode = (int)mode;
            Assert.Equal("C\r\n" + expected + "\r\n", Run(prj));
        }

        [Theory]
        [InlineData("LeadingSpaces", "  a  b  ", "a  b  ")]
        [InlineData("TrailingSpaces", "  a  b  ", "  a  b")]
        [InlineData("DupSpaces", "  a   b  c  ", "  a b c  ")]
        [InlineData("DupSpaces", "   ", "   ")]
        [InlineData("LostSpaces", "a.b!c? d", "a. b! c? d")]
        [InlineData("NonPrintable", "a\u0001b\u007fc", "abc")]
        public void SpacesAndNonPrintableRules(string rule, string value, string expected)
        {
            CLProject prj = Project("C\r\n" + value + "\r\n");
            // The rule is set by its property name through reflection, so each name must match a
            // bool property of CLProject.
            typeof(CLProject).GetProperty(rule).SetValue(prj, true);
            Assert.Equal("C\r\n" + expected + "\r\n", Run(prj));
        }

        [Fact]
        public void ColumnCapMode_SetsThatColumnsOwnRules_OthersKeepTheProjects()
        {
            CLProject prj = Project("A\tB\tC\r\naB\tcD\teF\r\n");
            prj.CapMode = (int)CapitalizationMode.CM_ALL_BIG;
            prj.ReloadColumnList();
            prj.IsUnsaved = false;
            // Set without UseCustom, so the project's ALL_BIG still applies: "aB" becomes "AB".
            prj.data.columns[0].op.mode = CapitalizationMode.CM_ALL_SMALL;     // own rules not in use (UseCustom false)
            prj.data.columns[1].CapMode = (int)CapitalizationMode.CM_ALL_SMALL; // as the ColumnCapMode combo box sets it
            // Setting CapMode must raise a change that marks the project unsaved, which is why
            // IsUnsaved was cleared first.
            Assert.True(prj.IsUnsaved);
            prj.Run(null);
            Assert.Equal("A\tB\tC\r\nAB\tcd\tEF\r\n", File.ReadAllText(prj.TargetFile));
        }

        [Fact]
        public void RowRules_SendDuplicatesAndBrokenRowsToTheirFiles_AndKeepTheHeader()
        {
            CLProject prj = Project("A\tB\r\nx\ty\r\n\r\nx\ty\r\nbroken\r\nz\tw\r\n");
            prj.RemoveDupes = true;
            prj.RemoveEmpty = true;
            prj.DubFile = F("dup.txt");
            prj.BrokenFile = F("broken.txt");
            // The empty row is removed rather than sent to the broken file, and the duplicate file
            // repeats the header.
            Assert.Equal("A\tB\r\nx\ty\r\nz\tw\r\n", Run(prj));
            Assert.Equal("A\tB\r\nx\ty\r\n", File.ReadAllText(F("dup.txt")));
            Assert.Equal("broken\r\n", File.ReadAllText(F("broken.txt")));
        }

        [Fact]
        public void RowRules_Off_KeepDuplicates_AndAnEmptyRowIsBroken()
        {
            CLProject prj = Project("A\tB\r\nx\ty\r\n\r\nx\ty\r\n");
            Assert.Equal("A\tB\r\nx\ty\r\nx\ty\r\n", Run(prj));
            // The header is not counted, and the empty row counts among the 3 rows but is not
            // written.
            Assert.Equal("Done. 3 rows.", prj.msgResult);
        }

        [Theory]
        [InlineData(1, "", ",")]
        [InlineData(2, ";", ";")]
        [InlineData(2, "", "\t")]
        public void Separators(int format, string separator, string splitter)
        {
            CLProject prj = Project("A" + splitter + "B\r\na" + splitter + "b\r\n");
            prj.FileFormat = format;
            prj.FileSeparator = separator;
            prj.CapMode = (int)CapitalizationMode.CM_ALL_BIG;
            Assert.Equal("A" + splitter + "B\r\nA" + splitter + "B\r\n", Run(prj));
        }

        [Fact]
        public void DemoCleansTheFirst50Rows()
        {
            // Sixty rows, but the output keeps only the header plus the first 50, so lines[50] is
            // "r50".
            CLProject prj = Project("C\r\n" + string.Concat(Enumerable.Range(1, 60).Select(i => "r" + i + "\r\n")));
            string[] lines = Run(prj).Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(51, lines.Length);
            Assert.Equal("r50", lines[50]);
        }
    }
}
