/*
 * Tests of the project's refusals, written as msgResult, and of its HTML report, column naming and
 * saving to a file and loading it back.
 */
using System.IO;
using Xunit;

namespace fcleaner.Tests
{
    // The project: its error paths, report, column list and file
    public class ProjectTests : TempFolder
    {
        [Theory]
        [InlineData("missing.txt", "out.txt", "Could not find source file: ")]
        [InlineData("src.txt", "", "Target files name must be specified")]
        [InlineData("src.txt", "src.txt", "Source and Target files must be different")]
        [InlineData("src.txt", "nofolder/out.txt", "")]
        public void RunRefusesBadFiles_InMsgResult(string source, string target, string message)
        {
            CLProject prj = Project("C\r\nx\r\n");
            prj.SourceFile = F(source);
            prj.TargetFile = target.Length > 0 ? F(target) : "";
            prj.Run(null);
            Assert.StartsWith(message, prj.msgResult);
            Assert.DoesNotContain("Done", prj.msgResult);
            // Nothing is written when a refusal happens.
            Assert.False(File.Exists(F("out.txt")));
        }

        [Fact]
        public void Report_HasSummaryModificationsAndTotals()
        {
            CLProject prj = Project("A\tB\r\nab\tx\r\nab\tx\r\n");
            prj.CapMode = (int)CapitalizationMode.CM_ALL_BIG;
            prj.RemoveDupes = true;
            prj.AutoOpenReport = false;
            prj.ReportFile = F("report.html");
            Run(prj);
            string html = File.ReadAllText(F("report.html"));
            // "(demo)" in the heading matches the demo row limit that the cleaning tests check.
            Assert.Contains("<h3>Data Cleaning Report (demo)</h3>", html);
            Assert.Contains("<td>Source File</td><td>" + F("src.txt") + "</td>", html);
            Assert.Contains("<td>Value made upper</td><td>'ab' -> 'AB'</td>", html);
            Assert.Contains("Duplicated row removed, original row is #1", html);
            Assert.Contains("<h4>Total rows: 2. Checked values: 2. Modifications: 3.</h4>", html);
            // The page is closed, so End ran after the totals.
            Assert.EndsWith("</body></html>\r\n", html);
        }

        [Fact]
        public void Report_ThatCannotBeWritten_DoesNotStopTheRun()
        {
            CLProject prj = Project("C\r\nx\r\n");
            // Begin fails on the missing folder, but the cleaning still finishes.
            prj.ReportFile = F("nofolder/report.html");
            Assert.Equal("C\r\nx\r\n", Run(prj));
            Assert.Equal("Done. 1 rows.", prj.msgResult);
        }

        [Theory]
        [InlineData(true, "Name,City")]
        [InlineData(false, "F1,F2,F3,F4")]
        public void ReloadColumnList_NamesColumnsByHeaderOrNumber(bool header, string names)
        {
            // With a header the list keeps "Name" and "City" only; without one, the four fields
            // are numbered F1 to F4.
            CLProject prj = Project("Name\tCity\t\tx\r\n");
            prj.FileHasHeader = header;
            prj.CapMode = (int)CapitalizationMode.CM_ALL_SMALL;
            prj.ReloadColumnList();
            Assert.Equal(names, string.Join(",", System.Linq.Enumerable.Select(prj.data.columns, c => c.Name)));
            Assert.Equal(CapitalizationMode.CM_ALL_SMALL, prj.data.columns[0].op.mode);
            // Columns start as copies of the project's rules but do not use them as their own.
            Assert.False(prj.data.columns[0].UseCustom);
        }

        [Fact]
        public void Project_SavedAndLoadedBack()
        {
            CLProject prj = Project("A\tB\r\n");
            prj.ReloadColumnList();
            prj.FileSeparator = ";";
            prj.FileFormat = 2;
            prj.RemoveDupes = true;
            prj.data.columns[1].UseCustom = true;
            prj.data.columns[1].op.bDelNonPrint = true;
            // With FileName set, Save skips the Save As dialog.
            prj.FileName = F("p.fcl");
            Assert.True(prj.Save());

            CLProject back = new CLProject();
            Assert.Equal(F("p.fcl"), back.Load(F("p.fcl")));
            Assert.Equal(F("src.txt"), back.SourceFile);
            Assert.Equal(";", back.FileSeparator);
            Assert.Equal(2, back.FileFormat);
            Assert.True(back.RemoveDupes);
            Assert.Equal("B", back.data.columns[1].Name);
            Assert.True(back.data.columns[1].UseCustom && back.data.columns[1].op.bDelNonPrint);
            // A loaded project starts with no unsaved changes.
            Assert.False(back.IsUnsaved);
        }

        [Fact]
        public void Load_OfAFileThatIsNoProject_ReturnsEmpty()
        {
            File.WriteAllText(F("bad.fcl"), "not a project");
            // Load returns an empty name when the file is not a project.
            Assert.Equal("", new CLProject().Load(F("bad.fcl")));
        }
    }
}
