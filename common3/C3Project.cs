using System;
using System.ComponentModel;
using System.Net;
using System.Xml.Serialization;

namespace common3
{
    /// <summary>
    /// Project base class: a file of settings that the program loads, saves and runs
    /// </summary>
    public abstract class C3Project : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Result of the last run
        /// </summary>
        public string msgResult = "";
        /// <summary>
        /// Report writer
        /// </summary>
        public C3Html html = new C3Html();
        /// <summary>
        /// Project file name, empty for a new project
        /// </summary>
        public string FileName = "";
        /// <summary>
        /// Project files' dialog filter
        /// </summary>
        public string Filter;

        protected XmlSerializer xmlgen = null;

        private bool bUnsaved = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filter">Project files' dialog filter</param>
        public C3Project(string filter)
        {
            Filter = filter;
        }

        /// <summary>
        /// TRUE when the project has changes not saved
        /// </summary>
        public bool IsUnsaved
        {
            get { return bUnsaved; }
            set
            {
                // The event is raised only on a real change, so bindings do not refresh on
                // repeated marks.
                if (bUnsaved != value)
                {
                    bUnsaved = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsUnsaved"));
                }
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// Tell the bindings that every property changed
        /// </summary>
        public void NotifyAll()
        {
            // An empty property name tells WPF bindings that every property changed.
            OnPropertyChanged(new PropertyChangedEventArgs(""));
        }

        /// <summary>
        /// A project's item changed: the project is unsaved
        /// </summary>
        public void ItemChanged(object sender, PropertyChangedEventArgs e)
        {
            // The signature matches PropertyChangedEventHandler, so this can be attached to each
            // item's PropertyChanged.
            IsUnsaved = true;
        }

        /// <summary>
        /// Make a new project
        /// </summary>
        public virtual void Clear()
        {
            // The name and the unsaved flag are reset first; then all bindings refresh and read
            // the new values.
            FileName = "";
            IsUnsaved = false;
            NotifyAll();
        }

        public abstract void Report(C3Settings sett);
        protected abstract string DoSave(string FileName, bool IsNew);
        protected abstract string DoLoad(string FileName);

        /// <summary>
        /// Load the project file
        /// </summary>
        /// <returns>The file name, empty when the project was not loaded</returns>
        public string Load(string file)
        {
            string res = DoLoad(file);
            // When DoLoad returns an empty name, the current file name stays.
            if (res.Length > 0)
                FileName = res;
            return res;
        }

        /// <summary>
        /// Save the project to its file, asking for one when it has none
        /// </summary>
        /// <returns>FALSE if the project was not saved</returns>
        public bool Save()
        {
            if (FileName.Length == 0)
                return SaveAs();
            // DoSave's result is not used here. Success is read from IsUnsaved, so DoSave must
            // clear it once the file is written.
            DoSave(FileName, false);
            return !IsUnsaved;
        }

        /// <summary>
        /// Save the project to a file that the user selects
        /// </summary>
        /// <returns>FALSE if the project was not saved</returns>
        public bool SaveAs()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = Filter;
            dlg.Title = "Save Project As";
            if (dlg.ShowDialog() != true)
                return false;
            // FileName takes whatever DoSave returns, so DoSave must return the saved file's name.
            FileName = DoSave(dlg.FileName, true);
            return !IsUnsaved;
        }

        /// <summary>
        /// Write a report section's title and start its table
        /// </summary>
        public void HtmlTableHeader(string title)
        {
            // title is written as HTML, not encoded. The caller closes the table with
            // html.TableEnd.
            html.Write(String.Format("<h4>{0}</h4>\r\n", title));
            html.Write("<table border=1 cellspacing=0 cellpadding=3>\r\n");
        }

        /// <summary>
        /// Write one row of a report's summary
        /// </summary>
        public void ReportSummaryItem(string name, string value)
        {
            html.TableRowBegin(false, "");
            html.TableElem(name);
            // Only the value is HTML-encoded; name is passed through as HTML. An empty value
            // becomes &nbsp; so the cell is not left blank.
            html.TableElem(value.Length > 0 ? WebUtility.HtmlEncode(value) : "&nbsp;");
            html.TableRowEnd();
        }
    }
}
