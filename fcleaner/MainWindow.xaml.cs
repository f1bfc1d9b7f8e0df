/*
 * Hosts the cleaning project in a WPF window, binding its tabs, column list and option lists to a
 * CLProject and running the project on the base class's BackgroundWorker. Exec starts the run;
 * DoRun does the work off the UI thread; DoRunProgress and DoRunComplete update the progress bar
 * and status text. CheckAndReload rebuilds the column list when the source file changes or no
 * rules exist, before a run and when the third tab opens. The file pickers only store chosen paths
 * on the project, with the dialog filter chosen by the current file format.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using common3;

namespace fcleaner
{
    /// <summary>
    /// Reasonable column capitalization modes
    /// </summary>
    public enum CapitalizationMode : int
    {
        /// <summary>
        /// Each mode has a fixed integer value, so it keeps its meaning when handled as an int.
        /// </summary>
        CM_NONE = 0,
        CM_ALL_BIG = 1,
        CM_ALL_SMALL = 2,
        CM_FIRST_BIG = 3,
        CM_PHRASE_BIG = 4
    }

    /// <summary>
    /// Adds no members to C3Settings; the window reads the base sett field back as this type
    /// through the settings property.
    /// </summary>
    public class FCSettings : C3Settings
    {
    }

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : C3MainWindow
    {
        /// <summary>
        /// The worker handlers are attached before the optional Exec call when bRun is set, so a
        /// run started at construction already reports progress and completion.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            proj = new CLProject();
            sett = new FCSettings();
            Initialize(Properties.Resources.PrName,
                        Properties.Resources.ProductURL,
                        Properties.Resources.SupportMail,
                        Properties.Resources.DemoDescr);
 
            RestorePosition();
            CmdLine();
            ReloadRecentFile();

            Tabs.DataContext = proj;
            // The same binding is set again in PostLoadAction.
            Columns.ItemsSource = project.data.columns;

            ColumnCapMode.ItemsSource = project.cmodes;
            ProjCapMode.ItemsSource = project.cmodes;
            FileFormats.ItemsSource = project.FormatNames;
            bgw.DoWork += new DoWorkEventHandler(DoRun);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DoRunComplete);
            bgw.ProgressChanged += new ProgressChangedEventHandler(DoRunProgress);
            SetTitle(true);
            if( bRun )
                Exec(null, null);
        }

        /// <summary>
        /// The cast throws InvalidCastException if sett holds another settings type.
        /// </summary>
        private FCSettings settings { get { return (FCSettings)sett; } }
        private CLProject project { get { return (CLProject)proj; } }

        /// <summary>
        /// The worker receives proj as its argument, but DoRun reads the project property instead.
        /// </summary>
        private void Exec(object sender, ExecutedRoutedEventArgs e)
        {
            isInRun = true;
            CheckAndReload();
            mProgress.Visibility = Visibility.Visible;
            bgw.RunWorkerAsync(proj);
        }

        /// <summary>
        /// Runs on the worker thread and passes bgw so Run can report progress; setting e.Cancel
        /// makes e.Cancelled true in DoRunComplete.
        /// </summary>
        private void DoRun(object sender, DoWorkEventArgs e)
        {
            project.Run(bgw);
            if( bgw.CancellationPending )
                e.Cancel = true;
        }

        private void DoRunComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            isInRun = false;
            mProgress.Visibility = Visibility.Hidden;
            // Status and log get the same text: "Cancelled" or the project's result message.
            C3Settings.log.Write(Ready.Text = e.Cancelled ? "Cancelled" : proj.msgResult);
            // WPF re-queries command enablement now, rather than waiting for the next input event.
            CommandManager.InvalidateRequerySuggested();
            if( bFirstRun )
                ShowLimitation();
            if( bQuit )
                Close();
        }

        private void DoRunProgress(object sender, ProgressChangedEventArgs e)
        {
            // A progress value of 42 shows "42 %" and moves the bar to 42.
            Ready.Text = String.Format("{0} %", e.ProgressPercentage);
            mProgress.Value = e.ProgressPercentage;
        }

        private void CheckAndReload()
        {
            // The comparison ignores case, so "C:\Data.csv" against "c:\data.csv" does not reload
            // unless the project has zero rules.
            if( String.Compare(sett.LastSourceFile, project.SourceFile, true) != 0 || project.nRules == 0 )
            {
                sett.LastSourceFile = project.SourceFile;
                // The new source path is saved to settings before the column list is rebuilt.
                sett.Save();
                project.ReloadColumnList();
            }
        }
        private void PageChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 2 is the tab that OnHelp maps to columns.html.
            if( Tabs.SelectedIndex == 2 )
                CheckAndReload();
        }

        protected override void PostLoadAction()
        {
            Columns.ItemsSource = project.data.columns;
        }

        private void OnHelp(object sender, ExecutedRoutedEventArgs e)
        {
            string page;

            // Tab 0 and any index other than 1 or 2 open index.html.
            switch( Tabs.SelectedIndex )
            {
                case 1: page = "options.html"; break;
                case 2: page = "columns.html"; break;
                default: page = "index.html"; break;
            }
            System.Windows.Forms.Help.ShowHelp(null, C3Settings.HelpFile, page);
        }

        private string GetAssociatedFilter()
        {
            // Only FF_SCV gets the CSV filter; every other format gets the text filter.
            return project.data.ffFileFormat == CLProject.FileFormats.FF_SCV ? Properties.Resources.CsvFilter : Properties.Resources.TextFilter;
        }

        private void SelectSourceFile(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = GetAssociatedFilter();
            dlg.Title = "Select Source Data File";
            // The project path changes only when the dialog returns true; cancelling keeps the old
            // value.
            if( dlg.ShowDialog() == true )
                project.SourceFile = dlg.FileName;
        }

        private void SelectTargetFile(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = GetAssociatedFilter();
            dlg.Title = "Save Cleaning Results to";
            if( dlg.ShowDialog() == true )
                project.TargetFile = dlg.FileName;
        }

        private void SelectReportFile(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // The report always uses the HTML filter, whatever the data format.
            dlg.Filter = Properties.Resources.HtmlFilter;
            dlg.Title = "Save Report to";
            if( dlg.ShowDialog() == true )
                project.ReportFile = dlg.FileName;
        }

        private void SelectDubFile(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = GetAssociatedFilter();
            dlg.Title = "Save Removed Duplicates to";
            if( dlg.ShowDialog() == true )
                project.DubFile = dlg.FileName;
        }

        private void SelectBrokenFile(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = GetAssociatedFilter();
            dlg.Title = "Save Broken Rows to";
            if( dlg.ShowDialog() == true )
                project.BrokenFile = dlg.FileName;
        }
    }
}
