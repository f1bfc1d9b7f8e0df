/*
 * Holds a file-cleaning project and carries it out. The settings live in the nested Data object,
 * which is what DoSave and DoLoad write and read as XML. The bindable properties expose Data's
 * fields to the UI, mark the project unsaved and raise change notifications. ReloadColumnList
 * reads the source's first line to build the column list. Run then reads the source line by line,
 * sends each row to the target, duplicates or broken-rows buffer, and cleans each kept column with
 * ClearOne under either the general or that column's own rules. Every change becomes a row in an
 * HTML report that RepBegin opens and Run closes, while Report writes a separate HTML page
 * describing the project's settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using System.Net;
using Microsoft.Win32;
using System.Diagnostics;

using common3;


namespace fcleaner
{
    /// <summary>
    /// Cleaning project class. Inherited from C3Project
    /// </summary>
    public class CLProject : C3Project
    {
        /// <summary>
        /// Project data types
        /// </summary>
        [Serializable]
        public class Data
        {
            /// <summary>
            /// Source files name
            /// </summary>
            public String sSourceFile;
            /// <summary>
            /// Target files name
            /// </summary>
            public String sTargetFile;
            /// <summary>
            /// Duplicated records save to file name
            /// </summary>
            public String sDubFile;
            /// <summary>
            /// Broken records save to file name
            /// </summary>
            public String sBrokenFile;
            /// <summary>
            /// Editing report file name
            /// </summary>
            public String sReportFile;
            /// <summary>
            /// TRUE if first string of a source file is header and should be copied to target file as-is
            /// </summary>
            public bool bFileHasHeader;
            /// <summary>
            /// TRUE if report file should be opend in default browser after cleanup is complete.
            /// </summary>
            public bool bOpenReport;
            /// <summary>
            /// [Custom format only] Column separator string. Only the first symbol is processed.
            /// </summary>
            public String sSeparator;

            /// <summary>
            /// Cleaning operations
            /// </summary>
            public PrOperations op = new PrOperations();
            /// <summary>
            /// Column operations
            /// </summary>
            public ObservableCollection<ColumnDef> columns = new ObservableCollection<ColumnDef>();

            /// <summary>
            /// Acceptable file formats [enum]
            /// </summary>
            public FileFormats ffFileFormat;

            /// <summary>
            /// Constructor
            /// </summary>
            public Data() { Clear(); }
            /// <summary>
            /// Clear the project. Make a new project.
            /// </summary>
            public void Clear()
            {
                // Resets to a new-project state: no columns, a header line expected, the report
                // auto-opened, tab-delimited format, and every file name and the separator set to
                // empty.
                columns.Clear();
                bFileHasHeader = true;
                sSourceFile = sTargetFile = sDubFile = sBrokenFile = sReportFile = "";
                bOpenReport = true;
                sSeparator = "";
                ffFileFormat = FileFormats.FF_TAB;
            }
        }
        /// <summary>
        /// File format values
        /// </summary>
        public enum FileFormats
        {
            /// <summary>
            /// Tab-delimated file
            /// </summary>
            FF_TAB,
            /// <summary>
            /// Comma separated values
            /// </summary>
            FF_SCV,
            /// <summary>
            /// File with custom separators
            /// </summary>
            FF_CUSTOM
        };

        /// <summary>
        /// Project data. For serialisation only.
        /// </summary>
        public Data data = new Data();
        /// <summary>
        /// File format title list
        /// </summary>
        public List<String> FormatNames = new List<string>();
        /// <summary>
        /// List of all capitalization modes
        /// </summary>
        public List<CapitalizationItem> cmodes = new List<CapitalizationItem>();


        /// <summary>
        /// Constructor
        /// </summary>
        public CLProject() : base(Properties.Resources.ProjFilter)
        {
            // Each title's position matches the numeric FileFormats value (0 tab, 1 comma, 2
            // custom), which is the same int the FileFormat property gets and sets.
            FormatNames.Add("Tab-delimited File");
            FormatNames.Add("Comma Separated Values");
            FormatNames.Add("File with Custom Separators");
            // RepCapMode looks these entries up by (int)op.mode, so this list must stay in the
            // same order as the numeric CapitalizationMode values.
            cmodes.Add(new CapitalizationItem(CapitalizationMode.CM_NONE, "Do nothing"));
            cmodes.Add(new CapitalizationItem(CapitalizationMode.CM_ALL_BIG, "WORD WORD WORD..."));
            cmodes.Add(new CapitalizationItem(CapitalizationMode.CM_ALL_SMALL, "word word word..."));
            cmodes.Add(new CapitalizationItem(CapitalizationMode.CM_FIRST_BIG, "Word Word Word..."));
            cmodes.Add(new CapitalizationItem(CapitalizationMode.CM_PHRASE_BIG, "Word word word. Word..."));
        }

        /// <summary>
        /// Clear the project
        /// </summary>
        override public void Clear()
        {
            // Project data goes back to its defaults first, and then C3Project clears its own
            // state.
            data.Clear();
            base.Clear();
        }

        /// <summary>
        /// Write project report: Copacity Mode row
        /// </summary>
        /// <param name="op">Given operation info block</param>
        /// <param name="Name">Columns name or ""</param>
        void RepCapMode(ColOperations op, string Name)
        {
            // Each Rep* helper writes one table row. A non-empty Name adds a leading column-name
            // cell for the three-column per-column table, while the general-rules table passes ""
            // to get two cells.
            html.TableRowBegin(false, "");
            if (Name.Length > 0)
                html.TableElem(Name);

            html.TableElem("Capitalization mode");
            // The mode's numeric value picks the description text. With the five entries added in
            // the constructor, only values 0 to 4 resolve.
            html.TableElem(cmodes[(int)op.mode].Name);
            html.TableRowEnd();
        }
        /// <summary>
        /// Write project report: Remove leading spaces row
        /// </summary>
        /// <param name="op">Given operation info block</param>
        /// <param name="Name">Columns name or ""</param>
        void RepLeadSpaces(ColOperations op, string Name)
        {
            html.TableRowBegin(false, "");
            if (Name.Length > 0)
                html.TableElem(Name);
            html.TableElem("Remove leading spaces");
            // The flag prints through bool.ToString as True or False. The sibling helpers below
            // print their flags the same way.
            html.TableElem(op.bLeadingSpaces.ToString());
            html.TableRowEnd();
        }
        /// <summary>
        /// Write project report: Remove trailing spaces
        /// </summary>
        /// <param name="op">Given operation info block</param>
        /// <param name="Name">Columns name or ""</param>
        void RepTrailSpaces(ColOperations op, string Name)
        {
            html.TableRowBegin(false, "");
            if (Name.Length > 0)
                html.TableElem(Name);
            html.TableElem("Remove trailing spaces");
            html.TableElem(op.bTrailingSpaces.ToString());
            html.TableRowEnd();
        }
        /// <summary>
        /// Write project report: Remove duplicate middle spaces
        /// </summary>
        /// <param name="op">Given operation info block</param>
        /// <param name="Name">Columns name or ""</param>
        void RepDupSpaces(ColOperations op, string Name)
        {
            html.TableRowBegin(false, "");
            if (Name.Length > 0)
                html.TableElem(Name);
            html.TableElem("Remove duplicated spaces");
            html.TableElem(op.bDupSpaces.ToString());
            html.TableRowEnd();
        }
        /// <summary>
        /// Write project report: Add missed spaces after punctuation
        /// </summary>
        /// <param name="op">Given operation info block</param>
        /// <param name="Name">Columns name or ""</param>
        void RepAddSpaces(ColOperations op, string Name)
        {
            html.TableRowBegin(false, "");
            if (Name.Length > 0)
                html.TableElem(Name);
            html.TableElem("Add lost spaces");
            html.TableElem(op.bLostSpaces.ToString());
            html.TableRowEnd();
        }
        /// <summary>
        /// Write project report: Remove non-printable symbols
        /// </summary>
        /// <param name="op">Given operation info block</param>
        /// <param name="Name">Columns name or ""</param>
        void RepDelNonPrintable(ColOperations op, string Name)
        {
            html.TableRowBegin(false, "");
            if (Name.Length > 0)
                html.TableElem(Name);
            html.TableElem("Remove non-printable symbols");
            html.TableElem(op.bDelNonPrint.ToString());
            html.TableRowEnd();
        }

        string HtmlVal(string val)
        {
            // HTML collapses runs of spaces, so each space becomes &nbsp; to keep the before/after
            // values exact. For example "a  b" is written as a&nbsp;&nbsp;b after the value is
            // HTML-encoded.
            return WebUtility.HtmlEncode(val).Replace(" ", "&nbsp;");
        }
        void ReportItem(long row, string column, string operation, string descr)
        {
            // Every reported item counts as one modification, including empty, duplicate and
            // broken rows. Run resets the counter and prints it in the report's closing line.
            AllChanges++;

            html.TableRowBegin(false, "");
            html.TableElem(row.ToString());
            // Row-level items pass an empty column name, and a &nbsp; cell keeps that table cell
            // from collapsing.
            html.TableElem(column.Length > 0 ? WebUtility.HtmlEncode(column) : "&nbsp;");
            html.TableElem(operation);
            html.TableElem(descr);
            html.TableRowEnd();
        }

        void WriteSummary(String title)
        {
            // Starts a Summary table through HtmlTableHeader and leaves it open. Both callers,
            // RepBegin and Report, close it with html.TableEnd right after.
            html.Write(String.Format("<h3>{0}</h3>", title));

            HtmlTableHeader("Summary");
            html.TableRowBegin(true, "bgcolor=#c6c6c6");
            html.TableElemBegin("width=200");
            html.Write("Property");
            html.TableElemEnd();
            html.TableElem("Value");
            html.TableRowEnd();

            // The version comes from the assembly held by the shared log object. The timestamp
            // uses the short general date/time format of the current culture.
            ReportSummaryItem("Right File Cleaner Version", common3.C3Settings.log.asmb.Version.ToString());
            ReportSummaryItem("Report Created", DateTime.Now.ToString("g"));
            ReportSummaryItem("Source File", data.sSourceFile);
            ReportSummaryItem("Output File", data.sTargetFile);
            ReportSummaryItem("Save Duplicated Records to", data.sDubFile);
            ReportSummaryItem("Save Broken Records to", data.sBrokenFile);
            ReportSummaryItem("Save Cleaning Report to", data.sReportFile);
            ReportSummaryItem("Number of Data Columns", data.columns.Count.ToString());
        }

        void RepBegin()
        {
            // The execution report is only written when a report file name is set. If it cannot be
            // opened, the user is told and no report rows are written by this method.
            if (ReportFile.Length > 0)
            {
                if (!html.Begin(ReportFile))
                {
                    MessageBox.Show(ReportFile + "\r\n" + html.ErrorMessage, "Execution Report", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                string sTitle = "Data Cleaning Report";
                sTitle += " (demo)";

                WriteSummary(sTitle);

                html.TableEnd();

                // The Modifications table is deliberately left open. ReportItem appends a row to
                // it for every change during Run, and Run closes it and adds the totals line.
                HtmlTableHeader("Modifications");
                html.TableRowBegin(true, "bgcolor=#c6c6c6");
                html.TableElem("Row");
                html.TableElem("Column");
                html.TableElem("Operation");
                html.TableElem("Details");
                html.TableRowEnd();
            }
        }

        /// <summary>
        /// Callback to show the project execution results.
        /// </summary>
        /// <param name="sett">Application settings</param>
        public override void Report(C3Settings sett)
        {
            // Report is independent of Run: it asks for its own output file, describes the current
            // settings rather than a cleaning pass, and opens the result with the shell's default
            // program for the file.
            FileDialog fd = new SaveFileDialog();

            fd.Filter = Properties.Resources.HtmlFilter;
            fd.Title = "Save Project Report to";

            if (fd.ShowDialog() != true)
                return;

            if (!html.Begin(fd.FileName))
            {
                MessageBox.Show(html.ErrorMessage, "Project Report", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }


            // --------------

            string sTitle = "Cleaning Project Report";
            sTitle += " (demo)";

            WriteSummary(sTitle);

            html.TableEnd();

            //--

            HtmlTableHeader("General Cleaning Rules");
            html.TableRowBegin(true, "bgcolor=#c6c6c6");
            html.TableElemBegin("width=200");
            html.Write("Option");
            html.TableElemEnd();
            html.TableElem("Property");
            html.TableRowEnd();

            // The general rules are written with an empty name so each row has only an Option and
            // a Property cell.
            RepCapMode(data.op.col, "");
            RepLeadSpaces(data.op.col, "");
            RepTrailSpaces(data.op.col, "");
            RepDupSpaces(data.op.col, "");
            RepAddSpaces(data.op.col, "");
            RepDelNonPrintable(data.op.col, "");
            html.TableEnd();

            //--

            HtmlTableHeader("Column Level Cleaning Rules");
            html.TableRowBegin(true, "bgcolor=#c6c6c6");
            html.TableElemBegin("width=200");
            html.Write("Column");
            html.TableElemEnd();
            html.TableElem("Option");
            html.TableElem("Property");
            html.TableRowEnd();

            // Column names are HTML-encoded once here and passed to every row of that column.
            foreach (ColumnDef c in data.columns)
            {
                string colName = WebUtility.HtmlEncode(c.Name);
                // Only columns with UseCustom set list their own six options. Others get a single
                // row saying they follow the general rules.
                if (c.UseCustom)
                {
                    RepCapMode(c.op, colName);
                    RepLeadSpaces(c.op, colName);
                    RepTrailSpaces(c.op, colName);
                    RepDupSpaces(c.op, colName);
                    RepAddSpaces(c.op, colName);
                    RepDelNonPrintable(c.op, colName);

                }
                else
                {
                    html.TableRowBegin(false, "");
                    html.TableElem(colName);
                    html.TableElem("the column has no individual cleaning properites.");
                    html.TableElem("&nbsp;");
                    html.TableRowEnd();
                }
            }
            html.TableEnd();

            html.End(true);
            // Process.Start on the file name opens the saved report in the program the system
            // associates with HTML files.
            Process.Start(fd.FileName);
        }

        #region Bindable Properties
        /// <summary>
        /// Bindable: capitalization mode
        /// </summary>
        [XmlIgnore()]
        public int CapMode
        {
            // The enum is exposed as an int so it can bind to a list index. The setter casts it
            // back without range checking.
            get { return (int)data.op.col.mode; }
            set
            {
                // Each setter below follows the same pattern: nothing happens when the value is
                // unchanged; otherwise the project is marked unsaved, Data is updated, and
                // PropertyChanged is raised for this property alone.
                if (value != (int)data.op.col.mode)
                {
                    IsUnsaved = true;
                    data.op.col.mode = (CapitalizationMode)value;
                    OnPropertyChanged(new PropertyChangedEventArgs("CapMode"));
                }
            }
        }
        /// <summary>
        /// Bindable: source file name
        /// </summary>
        [XmlIgnore()]
        public String SourceFile
        {
            get { return data.sSourceFile; }
            set
            {
                if (value != data.sSourceFile)
                {
                    IsUnsaved = true;
                    data.sSourceFile = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SourceFile"));
                }
            }
        }
        /// <summary>
        /// Bindable: target file name
        /// </summary>
        [XmlIgnore()]
        public String TargetFile
        {
            get { return data.sTargetFile; }
            set
            {
                if (data.sTargetFile != value)
                {
                    IsUnsaved = true;
                    data.sTargetFile = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TargetFile"));
                }
            }
        }
        /// <summary>
        /// Bindable: file name to save duplicated records to
        /// </summary>
        [XmlIgnore()]
        public String DubFile
        {
            get { return data.sDubFile; }
            set
            {
                if (data.sDubFile != value)
                {
                    IsUnsaved = true;
                    data.sDubFile = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("DubFile"));
                }
            }
        }
        /// <summary>
        /// Bindable: file name to save broken records to
        /// </summary>
        [XmlIgnore()]
        public String BrokenFile
        {
            get { return data.sBrokenFile; }
            set
            {
                if (data.sBrokenFile != value)
                {
                    IsUnsaved = true;
                    data.sBrokenFile = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("BrokenFile"));
                }
            }
        }
        /// <summary>
        /// Bindable: file name to save cleaning report to
        /// </summary>
        [XmlIgnore()]
        public String ReportFile
        {
            get { return data.sReportFile; }
            set
            {
                if (data.sReportFile != value)
                {
                    IsUnsaved = true;
                    data.sReportFile = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ReportFile"));
                }
            }
        }
        /// <summary>
        /// Bindable: if TRUE the all duplicated string will be removed.
        /// </summary>
        [XmlIgnore()]
        public bool RemoveDupes
        {
            get { return data.op.bRemoveDupes; }
            set
            {
                if (data.op.bRemoveDupes != value)
                {
                    IsUnsaved = true;
                    data.op.bRemoveDupes = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("RemoveDupes"));
                }
            }
        }
        /// <summary>
        /// Bindable: if TRUE first line in the source file will be skipped
        /// </summary>
        [XmlIgnore()]
        public bool FileHasHeader
        {
            get { return data.bFileHasHeader; }
            set
            {
                if (data.bFileHasHeader != value)
                {
                    IsUnsaved = true;
                    data.bFileHasHeader = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("FileHasHeader"));
                }
            }
        }
        /// <summary>
        /// Bindable: Remove empty strings
        /// </summary>
        [XmlIgnore()]
        public bool RemoveEmpty
        {
            get { return data.op.bRemoveEmpty; }
            set
            {
                if (data.op.bRemoveEmpty != value)
                {
                    IsUnsaved = true;
                    data.op.bRemoveEmpty = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("RemoveEmpty"));
                }
            }
        }
        /// <summary>
        /// Bindable: Remove leading spaces
        /// </summary>
        [XmlIgnore()]
        public bool LeadingSpaces
        {
            get { return data.op.col.bLeadingSpaces; }
            set
            {
                if (data.op.col.bLeadingSpaces != value)
                {
                    IsUnsaved = true;
                    data.op.col.bLeadingSpaces = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("LeadingSpaces"));
                }
            }
        }
        /// <summary>
        /// Bindable: Remove trailing spaces
        /// </summary>
        [XmlIgnore()]
        public bool TrailingSpaces
        {
            get { return data.op.col.bTrailingSpaces; }
            set
            {
                if (data.op.col.bTrailingSpaces != value)
                {
                    IsUnsaved = true;
                    data.op.col.bTrailingSpaces = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TrailingSpaces"));
                }
            }
        }
        /// <summary>
        /// Bindable: Add lost spaces after punctuation
        /// </summary>
        [XmlIgnore()]
        public bool LostSpaces
        {
            get { return data.op.col.bLostSpaces; }
            set
            {
                if (data.op.col.bLostSpaces != value)
                {
                    IsUnsaved = true;
                    data.op.col.bLostSpaces = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("LostSpaces"));
                }
            }
        }
        /// <summary>
        /// Bindable: Remove nonprintable symbols
        /// </summary>
        [XmlIgnore()]
        public bool NonPrintable
        {
            get { return data.op.col.bDelNonPrint; }
            set
            {
                if (data.op.col.bDelNonPrint != value)
                {
                    IsUnsaved = true;
                    data.op.col.bDelNonPrint = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("NonPrintable"));
                }
            }
        }
        /// <summary>
        /// Bindable: Remove duplicated spaces inside strings
        /// </summary>
        [XmlIgnore()]
        public bool DupSpaces
        {
            get { return data.op.col.bDupSpaces; }
            set
            {
                if (data.op.col.bDupSpaces != value)
                {
                    IsUnsaved = true;
                    data.op.col.bDupSpaces = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("DupSpaces"));
                }
            }
        }
        /// <summary>
        /// Bindable: Open cleaning report after the project execution is complete
        /// </summary>
        [XmlIgnore()]
        public bool AutoOpenReport
        {
            get { return data.bOpenReport; }
            set
            {
                if (data.bOpenReport != value)
                {
                    IsUnsaved = true;
                    data.bOpenReport = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("AutoOpenReport"));
                }
            }
        }
        /// <summary>
        /// Bindable: file separator string. For custom separator only.
        /// </summary>
        [XmlIgnore()]
        public String FileSeparator
        {
            get { return data.sSeparator; }
            set
            {
                if (data.sSeparator != value)
                {
                    IsUnsaved = true;
                    data.sSeparator = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("FileSeparator"));
                }
            }
        }
        /// <summary>
        /// Bindable: Type of source file
        /// </summary>
        [XmlIgnore()]
        public int FileFormat
        {
            get { return (int)data.ffFileFormat; }
            set
            {
                if ((int)data.ffFileFormat != value)
                {
                    IsUnsaved = true;
                    data.ffFileFormat = (FileFormats)value;
                    // An empty property name tells bindings that every property changed. That
                    // refresh is needed because NeedSeparator is derived from the format and has
                    // no setter of its own to raise a notification.
                    OnPropertyChanged(new PropertyChangedEventArgs(""));
                }
            }
        }
        /// <summary>
        /// Bindable: the separator editbox should be visible only if the file is custom format with custom separator.
        /// </summary>
        [XmlIgnore()]
        public Visibility NeedSeparator
        {
            // The separator box is shown only for FF_CUSTOM, because ColSplitter ignores
            // sSeparator for the other two formats.
            get { return (data.ffFileFormat != CLProject.FileFormats.FF_CUSTOM ? Visibility.Collapsed : Visibility.Visible); }
        }
        #endregion Bindable Properties

        /// <summary>
        /// Count of ReportItem calls in the current Run. Run resets it to zero and prints it as
        /// Modifications in the report footer.
        /// </summary>
        long AllChanges;

        /// <summary>
        /// Maps a line's TextCRC32 value to the row number where that value was first seen. Run
        /// clears it at the start, so duplicates are only detected within one run.
        /// </summary>
        Dictionary<UInt32, long> IsPresent = new Dictionary<uint, long>();

        /// <summary>
        /// Check if the line is exactly like any previously checked line.
        /// </summary>
        /// <param name="line">Line tgo check</param>
        /// <param name="row">Its row number</param>
        /// <returns>Original line number or -1.</returns>
        long IsDuplicate(String line, long row)
        {
            // Lines are compared by their TextCRC32 value, not by their text.
            UInt32 lineCRC32 = C3Globals.TextCRC32(line);

            // A repeated value returns the first row that produced it and leaves the map
            // unchanged. For example, rows 3 and 9 being equal makes row 9 return 3.
            if (IsPresent.ContainsKey(lineCRC32))
                return IsPresent[lineCRC32];

            // A new value is recorded with this row, and -1 tells Run the line is not a duplicate.
            IsPresent.Add(lineCRC32, row);

            return -1;
        }

        /// <summary>
        /// Clear one column
        /// </summary>
        /// <param name="val">Column original data</param>
        /// <param name="ColName">Column name</param>
        /// <param name="row">Row number</param>
        /// <param name="op">Cleaning operations</param>
        /// <returns>Normalized string</returns>
        String ClearOne(String val, String ColName, long row, ColOperations op)
        {
            // Applies the enabled operations in a fixed order, each to the result of the one
            // before. Every step that actually changes the value is reported with its before and
            // after text.
            String sTemp;

            // Capitalization runs first. CM_NONE, or any other value, leaves the text as it is.
            switch (op.mode)
            {
                case CapitalizationMode.CM_ALL_BIG:
                    sTemp = val.ToUpper();
                    if (val != sTemp)
                    {
                        ReportItem(row, ColName, "Value made upper", String.Format("'{0}' -> '{1}'", HtmlVal(val), HtmlVal(sTemp)));
                        val = sTemp;
                    }
                    break;
                case CapitalizationMode.CM_ALL_SMALL:
                    sTemp = val.ToLower();
                    if (val != sTemp)
                    {
                        ReportItem(row, ColName, "Value made lower", String.Format("'{0}' -> '{1}'", HtmlVal(val), HtmlVal(sTemp)));
                        val = sTemp;
                    }
                    break;
                case CapitalizationMode.CM_FIRST_BIG:
                    sTemp = MakeFirstUp(val, false);
                    if (val != sTemp)
                    {
                        ReportItem(row, ColName, "Some first letters was capitalized", String.Format("'{0}' -> '{1}'", HtmlVal(val), HtmlVal(sTemp)));
                        val = sTemp;
                    }
                    break;
                case CapitalizationMode.CM_PHRASE_BIG:
                    sTemp = MakeFirstUp(val, true);
                    if (val != sTemp)
                    {
                        ReportItem(row, ColName, "Some phrase begins was capitalized", String.Format("'{0}' -> '{1}'", HtmlVal(val), HtmlVal(sTemp)));
                        val = sTemp;
                    }
                    break;
                case CapitalizationMode.CM_NONE:
                    break;
            } // end of switch

            // Control characters are removed before trimming, so spaces that sat behind them get
            // trimmed too. For example "\t  abc" becomes "  abc" here and then "abc" after
            // leading-space removal.
            if (op.bDelNonPrint)
            {
                sTemp = RemoveNonPrintable(val);
                if (sTemp != val)
                {
                    ReportItem(row, ColName, "Non-printable symbol(s) removed", String.Format("'{0}' -> '{1}'", HtmlVal(val), HtmlVal(sTemp)));
                    val = sTemp;
                }
            }

            // Only the space character is trimmed. Tabs and other whitespace at the start would
            // already be gone only if non-printable removal ran.
            if (op.bLeadingSpaces)
            {
                sTemp = val.TrimStart(new char[] { ' ' });
                if (sTemp != val)
                {
                    ReportItem(row, ColName, "Leading space(s) removed", String.Format("'{0}' -> '{1}'", HtmlVal(val), HtmlVal(sTemp)));
                    val = sTemp;
                }
            }

            if (op.bTrailingSpaces)
            {
                sTemp = val.TrimEnd(new char[] { ' ' });
                if (sTemp != val)
                {
                    ReportItem(row, ColName, "Trailing space(s) removed", String.Format("'{0}' -> '{1}'", HtmlVal(val), HtmlVal(sTemp)));
                    val = sTemp;
                }
            }

            if (op.bDupSpaces)
            {
                // RemoveMiddleSpaces keeps leading and trailing runs. Those runs go only when the
                // two trim options are also on.
                sTemp = RemoveMiddleSpaces(val);
                if (sTemp != val)
                {
                    ReportItem(row, ColName, "Duplicate space(s) removed", String.Format("'{0}' -> '{1}'", HtmlVal(val), HtmlVal(sTemp)));
                    val = sTemp;
                }
            }

            // Lost spaces are added last, after duplicate collapsing, so a space inserted here is
            // not merged away in the same pass.
            if (op.bLostSpaces)
            {
                sTemp = AddLostSpaces(val);
                if (sTemp != val)
                {
                    ReportItem(row, ColName, "Lost space(s) added", String.Format("'{0}' -> '{1}'", HtmlVal(val), HtmlVal(sTemp)));
                    val = sTemp;
                }
            }

            // The value returned is the cleaned text that Run writes into the target row.
            return val;
        }

        /// <summary>
        /// Add missed spaces after punctuation
        /// </summary>
        /// <param name="val">String to process</param>
        /// <returns>Modified string</returns>
        String AddLostSpaces(String val)
        {
            // Inserts one space after each '.', '!' or '?' that is directly followed by something
            // other than a space. For example "a.b!c" gives "a. b! c". Punctuation at the end of
            // the value gets nothing added, and "..." becomes ". . .".
            String sOut = "";
            bool wasPunct = false;
            foreach (char c in val)
            {
                if (wasPunct && c != ' ')
                    sOut += ' ';

                sOut += c;
                // The flag only looks one character back, so a following space or the end of the
                // string clears the need for an insert.
                wasPunct = c == '.' || c == '!' || c == '?';
            }
            return sOut;
        }

        /// <summary>
        /// Capitalize first letters
        /// </summary>
        /// <param name="val">String to process</param>
        /// <param name="phrase">If true then make the first symbol of a phrase capital.</param>
        /// <returns>Modified string</returns>
        String MakeFirstUp(String val, bool phrase)
        {
            // Phrase off: the first character and every character after a space is uppercased, so
            // "hello world" gives "Hello World". All other characters keep their case.
            String sOut = "";
            bool wasSpace = true;
            bool firstSymbol = true;
            foreach (char c in val)
            {
                // Phrase on: the first character of the value, or of a phrase, is uppercased, and
                // other word-initial characters are lowercased. Tracing "hello World. next" gives
                // "Hello world. Next".
                if (phrase)
                    sOut += (firstSymbol ? Char.ToUpper(c) : (wasSpace ? Char.ToLower(c) : c));
                else
                    sOut += (wasSpace ? Char.ToUpper(c) : c);

                // A space sets wasSpace but leaves firstSymbol as it is. Any other character
                // clears firstSymbol, so the spaces after a full stop do not use up the capital.
                if (!(wasSpace = (c == ' ')))
                    firstSymbol = false;

                // End-of-phrase punctuation re-arms the capital for the next non-space character.
                if (c == '.' || c == '!' || c == '?')
                    firstSymbol = true;
            }
            return sOut;
        }

        /// <summary>
        /// Remove duplicated middle spaces
        /// </summary>
        /// <param name="val">String to process</param>
        /// <returns>Modified string</returns>
        String RemoveMiddleSpaces(String val)
        {
            // Collapses runs of spaces inside the value to one space but keeps the leading and
            // trailing runs untouched. For example "  a   b  " gives "  a b  ".
            String sOut = "";
            bool wasSpace = false;

            int nStart = 0;
            int nPreLast = val.Length - 1;

            int nLeadSpaces = 0;
            int nLostSpaces = 0;
            // Counts the leading spaces so they can be put back unchanged at the end.
            while (nStart < val.Length && val[nStart] == ' ')
            {
                nStart++;
                nLeadSpaces++;
            }
            // Walks back over trailing spaces, stopping at nStart. For an all-space value such as
            // "   " nothing is in between and the value comes back unchanged.
            while (nPreLast >= nStart && val[nPreLast] == ' ')
            {
                nPreLast--;
                nLostSpaces++;
            }

            // Only the part between the first and last non-space characters is collapsed. A space
            // is kept only if the previous character was not one.
            for (int ii = nStart; ii <= nPreLast; ii++)
            {
                char c = val[ii];
                if (c == ' ')
                {
                    if (wasSpace)
                        continue;
                    wasSpace = true;
                }
                else
                    wasSpace = false;
                sOut += c;
            }

            // Any trailing run is appended as it was in the input.
            if (nPreLast < val.Length - 1)
                sOut += val.Substring(nPreLast + 1);

            // The leading run is restored in front of the collapsed middle.
            return (nLeadSpaces > 0 ? val.Substring(0, nLeadSpaces) : "") + sOut;
        }

        /// <summary>
        /// Remove all non-printable symbols.
        /// </summary>
        /// <param name="val">String to process</param>
        /// <returns>Modified string</returns>
        String RemoveNonPrintable(String val)
        {
            // Drops every character for which Char.IsControl is true, which includes tab, carriage
            // return and line feed, not only invisible symbols.
            String sOut = "";
            foreach (char c in val)
            {
                if (Char.IsControl(c))
                    continue;
                sOut += c;
            }
            return sOut;
        }

        /// <summary>
        /// Separator symbol
        /// </summary>
        /// <returns>Separator symbol char</returns>
        char ColSplitter()
        {
            // CSV uses a comma, and custom format uses the first character of sSeparator. Tab is
            // used for FF_TAB and for a custom format whose separator is empty.
            switch (data.ffFileFormat)
            {
                case FileFormats.FF_SCV:
                    return (',');
                case FileFormats.FF_CUSTOM:
                    if (data.sSeparator.Length > 0)
                        return (data.sSeparator[0]);
                    break;
            }
            return ('\t');
        }

        /// <summary>
        /// Clean the source file and save result to the target file
        /// </summary>
        /// <param name="bgw">Progressive BackgroundWorker object</param>
        public void Run(System.ComponentModel.BackgroundWorker bgw)
        {
            // Three checks happen before any file is touched: the source must exist, a target name
            // must be given, and the two names must differ, compared without regard to case. Each
            // failure sets msgResult and shows a warning.
            if (!File.Exists(SourceFile))
            {
                msgResult = "Could not find source file: " + SourceFile;
                MessageBox.Show(msgResult, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (TargetFile.Length == 0)
            {
                msgResult = "Target files name must be specified";
                MessageBox.Show(msgResult, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (String.Compare(SourceFile, TargetFile, true) == 0)
            {
                msgResult = "Source and Target files must be different";
                MessageBox.Show(msgResult, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The duplicates and broken-rows writers are only created when their file names are
            // set. Every later use of them checks for null.
            AWriter tgFile = new AWriter();
            AWriter dbFile = (DubFile.Length > 0 ? new AWriter() : null);
            AWriter bsFile = (BrokenFile.Length > 0 ? new AWriter() : null);
            try
            {
                FileInfo src = new FileInfo(SourceFile);
                long nRow = 0;
                long nTotal = 0;
                long nEstimatedRows = 0;
                long nCntr = 0;

                long nChecked = 0;

                char[] trimLineEnd = { '\r', '\n' };

                // Output is collected in three buffers with 64K capacity and flushed to their
                // writers in chunks, instead of writing each row separately.
                StringBuilder goodStr = new StringBuilder(1024 * 64);
                StringBuilder dubStr = new StringBuilder(1024 * 64);
                StringBuilder brkStr = new StringBuilder(1024 * 64);

                // The change counter and the duplicate map are reset so that a second Run on the
                // same project starts fresh.
                AllChanges = 0;
                IsPresent.Clear();

                char splitter = ColSplitter();

                using (StreamReader sr = new StreamReader(SourceFile))
                {
                    String sHeader = "";
                    // With a header, the first line is taken out of the data stream. It is later
                    // copied to the target and never cleaned or counted as a row.
                    if (FileHasHeader)
                        sHeader = sr.ReadLine();

                    // The target is opened only after the header read. If it fails, the run stops
                    // before any report is started.
                    if (!tgFile.Begin(TargetFile, false, C3Settings.log))
                    {
                        msgResult = tgFile.errorText;
                        MessageBox.Show(TargetFile + "\r\n" + tgFile.errorText, "Target File", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    RepBegin();

                    // An empty header line is not copied, and nothing is copied when FileHasHeader
                    // is off.
                    if (sHeader.Length > 0)
                    {
                        goodStr.Append(sHeader + "\r\n");
                    }

                    // A duplicates file that fails to open is dropped and the run continues
                    // without it. When a header was read, it is also put at the start of the
                    // duplicates buffer.
                    if (dbFile != null && !dbFile.Begin(DubFile, false, C3Settings.log))
                        dbFile = null;
                    else if (sHeader.Length > 0)
                        dubStr.Append(sHeader + "\r\n");

                    // The broken-rows file is treated the same way but never gets the header.
                    if (bsFile != null && !bsFile.Begin(BrokenFile, false, C3Settings.log))
                        bsFile = null;

                    String currentLine;
                    while ((currentLine = sr.ReadLine()) != null)
                    {
                        bool IsProcessed = false;

                        // nTotal sums line lengths in characters, without line endings, and is
                        // used only for the row estimate below.
                        nTotal += currentLine.Length;
                        // After 25 rows the total row count is estimated from the file size with
                        // integer division. For example, a 100,000-byte file whose first 25 lines
                        // hold 2,000 characters gives (100000 / 2000) * 25 = 1,250 rows and a
                        // progress step nCntr of 12.
                        if ((++nRow) == 25 && nTotal > 0)
                        {
                            nEstimatedRows = (src.Length / nTotal) * 25;
                            nCntr = nEstimatedRows / 100;
                        }

                        // Reading stops once more than 50 data rows have been read, so at most 50
                        // rows after any header are processed. The 51st row is read but not
                        // handled.
                        if (nRow > 50)
                            break;  //--------- SKIPPING LINES ---------//

                        // Cancellation is only checked on progress ticks, so while nCntr is 0 a
                        // pending cancel is not seen. On cancel the writers are shut down and the
                        // method returns without closing the report.
                        if (bgw != null && nCntr > 0 && nRow % nCntr == 0)
                        {
                            if (bgw.CancellationPending)
                            {
                                tgFile.Shutdown();
                                if (dbFile != null)
                                    dbFile.Shutdown();
                                if (bsFile != null)
                                    bsFile.Shutdown();
                                return;
                            }
                            // Percent is nRow * 100 / estimate. With the figures above, row 600
                            // reports 48.
                            bgw.ReportProgress((int)((nRow * 100) / nEstimatedRows));
                        }

                        // The trimmed line is used for the empty test and the column split, while
                        // the duplicate check and the raw copies to the duplicates and broken
                        // buffers use currentLine.
                        String line = currentLine.TrimEnd(trimLineEnd);

                        // A row that is empty after trimming is reported and dropped when
                        // RemoveEmpty is on. With the option off, the row goes on to the duplicate
                        // and column checks like any other.
                        if (RemoveEmpty && line.Length == 0)
                        {
                            ReportItem(nRow, "", "Empty row removed", "");
                            IsProcessed = true;
                        }
                        else
                        {
                            // Duplicate lookup runs only when RemoveDupes is on, and -1 means keep
                            // the row.
                            long iDup = RemoveDupes ? IsDuplicate(currentLine, nRow) : -1;

                            // A duplicate is reported with the row number of its first occurrence
                            // and left out of the target. It is also copied to the duplicates
                            // buffer when that file is open.
                            if (iDup >= 0)
                            {
                                if (dbFile != null)
                                    dubStr.Append(currentLine + "\r\n");
                                ReportItem(nRow, "", "Duplicated row removed, original row is #" + iDup.ToString(), ("'" + HtmlVal(currentLine) + "'"));
                                IsProcessed = true;
                            }
                            else
                            {
                                // Splitting is done on the single separator character. For
                                // example, with three columns defined, a line that splits into two
                                // fields is a broken row.
                                String[] sCols = line.Split(new char[] { splitter });
                                // A broken row is reported, logged with its found and expected
                                // counts, copied raw to the broken buffer if that file is open,
                                // and left out of the target.
                                if (sCols.Length != data.columns.Count)
                                {
                                    ReportItem(nRow, "", "Found broken row. " + sCols.Length.ToString() + " columns found, " + data.columns.Count.ToString() + " columns expected", "");
                                    C3Settings.log.Write(String.Format("Line #{0} is broken [{1}/{2} columns]", nRow, sCols.Length, data.columns.Count));
                                    if (bsFile != null)
                                        brkStr.Append(currentLine + "\r\n");
                                    // continue skips the flush checks and the CRLF for this row.
                                    // Since nothing was added to goodStr for it, the target gets
                                    // no blank line.
                                    continue;
                                }
                                else
                                    for (int ii = 0; ii < sCols.Length; ii++)
                                    {
                                        nChecked++;

                                        // The separator is put back between cleaned values, so a
                                        // kept row has the same number of fields it came in with.
                                        if (ii > 0)
                                            goodStr.Append(splitter);

                                        // A column with UseCustom set is cleaned with its own
                                        // rules, and any other column with the general rules in
                                        // data.op.col.
                                        goodStr.Append(ClearOne(sCols[ii], data.columns[ii].Name, nRow, data.columns[ii].UseCustom ? data.columns[ii].op : data.op.col));
                                    } // for columns

                            } // for not duplicate
                        } // for not empty

                        if (nRow > 50)
                            break;  //--------- SKIPPING LINES ---------//

                        // Each buffer is flushed once it reaches 48K characters and replaced with
                        // a fresh 64K builder, so it stays within its starting capacity.
                        if (goodStr.Length >= 1024 * 48)
                        {
                            tgFile.Write(goodStr);
                            goodStr = new StringBuilder(1024 * 64);
                        }

                        if (dbFile != null && dubStr.Length >= 1024 * 48)
                        {
                            dbFile.Write(dubStr);
                            dubStr = new StringBuilder(1024 * 64);
                        }

                        if (bsFile != null && brkStr.Length >= 1024 * 48)
                        {
                            bsFile.Write(brkStr);
                            brkStr = new StringBuilder(1024 * 64);
                        }

                        // Rows dropped as empty or duplicate get no terminator and leave no line
                        // in the target. A kept row always ends with CRLF, whatever line ending
                        // the source used.
                        if (!IsProcessed)
                            goodStr.Append("\r\n");

                    } // for all lines

                    // Whatever remains in the buffers after the loop is written before the writers
                    // are shut down.
                    if (goodStr.Length > 0)
                        tgFile.Write(goodStr);
                    if (dbFile != null && dubStr.Length > 0)
                        dbFile.Write(dubStr);
                    if (bsFile != null && brkStr.Length > 0)
                        bsFile.Write(brkStr);

                    tgFile.Shutdown();
                    sr.Close();
                    if (dbFile != null)
                        dbFile.Shutdown();
                    if (bsFile != null)
                        bsFile.Shutdown();

                    // msgResult holds the row count nRow as it stands after the loop.
                    msgResult = String.Format("Done. {0} rows.{1}{2}", nRow, "", "");

                    // The report footer is written only when a report file name is set. The report
                    // is opened afterwards if AutoOpenReport is on and the file exists.
                    if (ReportFile.Length > 0)
                    {
                        html.TableEnd();
                        html.Write(String.Format("<h4>Total rows: {0}. Checked values: {1}. Modifications: {2}.</h4>", nRow, nChecked, AllChanges));

                        html.End(true);
                        if (AutoOpenReport && File.Exists(ReportFile))
                            Process.Start(ReportFile);
                    }
                } // stream reader
            }
            catch (Exception e)
            {
                // Any exception during the run is logged with its message only, and the open
                // writers are shut down. No dialog is shown here.
                C3Settings.log.Write(e.Message);
                tgFile.Shutdown();
                if (dbFile != null)
                    dbFile.Shutdown();
                if (bsFile != null)
                    bsFile.Shutdown();
            }
        }

        /// <summary>
        /// Return the number of cleaning rules. 
        /// </summary>
        public int nRules { get { return data.columns.Count; } }     // Number of source columns. They have all cleaning rules

        /// <summary>
        /// Check the source file and fill the column table
        /// </summary>
        public void ReloadColumnList()
        {
            // The list is emptied first, so a missing or empty source file leaves the project with
            // no columns.
            data.columns.Clear();

            if (File.Exists(SourceFile))
            {
                using (StreamReader sr = new StreamReader(SourceFile))
                {
                    // Only the first line is read. With FileHasHeader on it names the columns, and
                    // otherwise it only fixes how many columns there are.
                    String sHeader = sr.ReadLine();
                    if (sHeader == null)
                        return;

                    String sTemp = sHeader.TrimEnd(new char[] { '\r', '\n' });
                    // The split uses the same separator as Run, so the file format and separator
                    // should be set before the list is reloaded.
                    String[] sCols = sTemp.Split(new char[] { ColSplitter() });
                    for (int ii = 0; ii < sCols.Length; ii++)
                    {
                        // With a header, the first empty name ends the list, so a header
                        // "id\tname\t" yields two columns. Without a header every field counts,
                        // empty or not.
                        if (FileHasHeader && sCols[ii].Length == 0)
                            break;

                        // Without a header, columns are named by position as F1, F2, F3 and so on.
                        String sFieldName = (FileHasHeader ? sCols[ii] : String.Format("F{0}", ii + 1));

                        // Each new column is built from its name and the current general rules
                        // data.op.col.
                        data.columns.Add(new ColumnDef(sFieldName, data.op.col));
                        // Subscribing ItemChanged lets edits made to a single column reach the
                        // project.
                        data.columns[data.columns.Count - 1].PropertyChanged += new PropertyChangedEventHandler(ItemChanged);

                    } // char for
                }
            }
        }

        /// <summary>
        /// For internal use only
        /// </summary>
        protected override String DoSave(String FileName, bool IsNew)
        {
            try
            {
                // The serializer is built for Data, not for the project object, and is created
                // once and kept in xmlgen for later saves and loads.
                if (xmlgen == null)
                    xmlgen = new XmlSerializer(typeof(Data));
                StreamWriter sw = new StreamWriter(FileName);
                xmlgen.Serialize(sw, data);
                sw.Close();
                // The unsaved flag is cleared only after the whole object has been written and the
                // stream closed.
                IsUnsaved = false;
            }
            catch (Exception e)
            {
                // On failure, a partly written file is deleted and the exception shown. The file
                // name is still returned and IsUnsaved stays as it was.
                if (File.Exists(FileName))
                    File.Delete(FileName);
                MessageBox.Show(e.ToString(), e.Message);
            }

            return (FileName);
        }

        /// <summary>
        /// For internal use only
        /// </summary>
        protected override String DoLoad(String FileName)
        {
            try
            {
                if (xmlgen == null)
                    xmlgen = new XmlSerializer(typeof(Data));
                using (StreamReader sr = new StreamReader(FileName))
                {
                    // Deserialization replaces the whole Data object, including its columns and
                    // operation settings.
                    data = (Data)xmlgen.Deserialize(sr);
                    sr.Close();
                    IsUnsaved = false;

                    // Event subscriptions are not stored in the XML, so each loaded column is
                    // hooked to ItemChanged again.
                    for (int ii = 0; ii < data.columns.Count; ii++)
                        data.columns[ii].PropertyChanged += new PropertyChangedEventHandler(ItemChanged);

                    NotifyAll();
                }
            }
            catch (UnauthorizedAccessException s)
            {
                // Access and I/O errors show only their message, and other exceptions show the
                // full text. Every failure returns an empty string instead of the file name.
                MessageBox.Show(s.Message);
                return ("");
            }
            catch (IOException s)
            {
                MessageBox.Show(s.Message);
                return ("");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), e.Message);
                return ("");
            }
            // A successful load returns the file name it was given.
            return (FileName);
        }
    }
}
