/*
 * Base window that program windows derive from: it starts the log, reads and saves the settings,
 * opens, saves and creates projects and handles the menu commands. A derived window must set proj
 * and sett, then call Initialize before RestorePosition, and CmdLine before ReloadRecentFile,
 * since each step reads what the one before set. Each load, new and save ends by calling SetTitle,
 * and load and new also call PostLoadAction. isInRun decides which commands are enabled: run
 * commands while it is false, and Break only while it is true.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace common3
{
    /// <summary>
    /// Main window base class: project commands, settings, log and the demo notice
    /// </summary>
    public class C3MainWindow : Window
    {
        protected C3Project proj;
        protected C3Settings sett;
        /// <summary>
        /// Cancellation must be on, because BackgroundWorker.CancelAsync throws when
        /// WorkerSupportsCancellation is false.
        /// </summary>
        protected BackgroundWorker bgw = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        /// <summary>
        /// Command line: /run runs the project at start, /quit closes the window after the run
        /// </summary>
        protected bool bRun = false, bQuit = false;
        /// <summary>
        /// While true, CanExec disables the commands and CanExecBreak enables Break.
        /// </summary>
        protected bool isInRun = false;
        /// <summary>
        /// ShowLimitation clears it, so a caller can show the demo notice only once.
        /// </summary>
        protected bool bFirstRun = true;

        /// <summary>
        /// Set once by Initialize, then used in titles, message boxes, About and the mail and web
        /// commands.
        /// </summary>
        private string sName = "", sProductURL = "", sSupportMail = "", sDemoDescr = "";
        /// <summary>
        /// The last flag passed to SetTitle, reused by the handlers that call it again.
        /// </summary>
        private bool bDemo = false;

        /// <summary>
        /// Start the log and read the saved settings
        /// </summary>
        protected void Initialize(string name, string productURL, string supportMail, string demoDescr)
        {
            sName = name;
            sProductURL = productURL;
            sSupportMail = supportMail;
            sDemoDescr = demoDescr;

            Directory.CreateDirectory(C3Settings.Folder);
            // The log goes into the settings folder and is named after the running assembly, so
            // Folder must exist first.
            C3Settings.log.Begin(Path.Combine(C3Settings.Folder, C3Settings.log.asmb.Name + ".log"), name);
            // Read returns the object it is called on when no file can be read, so sett must
            // already hold defaults here.
            sett = sett.Read();
            Closing += new CancelEventHandler(OnClosing);
        }

        protected void RestorePosition()
        {
            // Width stays 0 until a close has saved a position, so a first start keeps the default
            // placement.
            if (sett.Width > 0)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = sett.Left;
                Top = sett.Top;
                Width = sett.Width;
                Height = sett.Height;
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (!AskSave())
            {
                e.Cancel = true;
                return;
            }
            // RestoreBounds gives the normal-state size even when the window is maximized, so a
            // maximized close does not save the screen size.
            Rect r = RestoreBounds;
            if (!r.IsEmpty)
            {
                sett.Left = r.Left;
                sett.Top = r.Top;
                sett.Width = r.Width;
                sett.Height = r.Height;
            }
            sett.Save();
            // End clears the log's file name, so any later Write does nothing.
            C3Settings.log.End();
        }

        /// <summary>
        /// Offer an unsaved project for saving
        /// </summary>
        /// <returns>FALSE if the user cancelled</returns>
        protected bool AskSave()
        {
            if (!proj.IsUnsaved)
                return true;
            switch (MessageBox.Show("The project has unsaved changes. Save them?", sName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
            {
                case MessageBoxResult.Yes:
                    // Save returns false when its Save As dialog is cancelled, and that also
                    // cancels the close or open.
                    return proj.Save();
                case MessageBoxResult.No:
                    return true;
            }
            // Cancel, or closing the box, keeps the current project.
            return false;
        }

        /// <summary>
        /// Command line: a project file to open, /run, /quit
        /// </summary>
        protected void CmdLine()
        {
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path. Arguments that are neither a switch nor an existing
            // file are ignored. If several files are named, each is loaded in turn and the last
            // one stays.
            for (int ii = 1; ii < args.Length; ii++)
            {
                if (String.Compare(args[ii], "/run", true) == 0)
                    bRun = true;
                else if (String.Compare(args[ii], "/quit", true) == 0)
                    bQuit = true;
                else if (File.Exists(args[ii]))
                    LoadProject(args[ii]);
            }
        }

        /// <summary>
        /// Reopen the last project when none was named
        /// </summary>
        protected void ReloadRecentFile()
        {
            // Only when CmdLine loaded nothing, because FileName stays empty until a load
            // succeeds.
            if (proj.FileName.Length == 0 && File.Exists(sett.LastProject))
                LoadProject(sett.LastProject);
        }

        private void LoadProject(string file)
        {
            // Load returns an empty string on failure, so LastProject changes only on success,
            // while PostLoadAction and the title still run.
            if (proj.Load(file).Length > 0)
                sett.LastProject = proj.FileName;
            PostLoadAction();
            SetTitle(bDemo);
        }

        protected void SetTitle(bool bDemo)
        {
            this.bDemo = bDemo;
            // For example, with bDemo true and file "C:\p\a.fcl", the title is sName + " (demo) -
            // a.fcl". A project with no file shows "New Project".
            Title = sName + (bDemo ? " (demo) - " : " - ") + (proj.FileName.Length > 0 ? Path.GetFileName(proj.FileName) : "New Project");
        }

        /// <summary>
        /// The demo description, once, after the first run
        /// </summary>
        protected void ShowLimitation()
        {
            bFirstRun = false;
            MessageBox.Show(sDemoDescr, sName, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Called after each New, Open and load
        /// </summary>
        protected virtual void PostLoadAction()
        {
        }

        #region Command handlers
        protected void Open(object sender, ExecutedRoutedEventArgs e)
        {
            if (!AskSave())
                return;
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = proj.Filter;
            dlg.Title = "Open Project";
            if (dlg.ShowDialog() == true)
                LoadProject(dlg.FileName);
        }

        protected void Save(object sender, ExecutedRoutedEventArgs e)
        {
            if (proj.Save())
                Saved();
        }

        protected void SaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            if (proj.SaveAs())
                Saved();
        }

        private void Saved()
        {
            sett.LastProject = proj.FileName;
            SetTitle(bDemo);
        }

        protected void NewProject(object sender, ExecutedRoutedEventArgs e)
        {
            if (!AskSave())
                return;
            // Clear empties FileName, so the title shows "New Project".
            proj.Clear();
            PostLoadAction();
            SetTitle(bDemo);
        }

        protected void CloseApp(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        protected void ViewLog(object sender, ExecutedRoutedEventArgs e)
        {
            if (File.Exists(C3Settings.log.sFile))
                Process.Start(C3Settings.log.sFile);
        }

        protected void TruncateLog(object sender, ExecutedRoutedEventArgs e)
        {
            C3Settings.log.Truncate();
        }

        protected void About(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show(String.Format("{0}\r\nVersion {1}\r\n{2}\r\n{3}", sName, C3Settings.log.asmb.Version, sProductURL, sSupportMail), "About", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        protected void ExecBreak(object sender, ExecutedRoutedEventArgs e)
        {
            // This only sets CancellationPending. The running work must check it and stop on its
            // own.
            bgw.CancelAsync();
        }

        protected void EMail(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start("mailto:" + sSupportMail);
        }

        protected void OrderNow(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(sProductURL);
        }

        protected void WebSite(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(sProductURL);
        }

        protected void ProjectReport(object sender, ExecutedRoutedEventArgs e)
        {
            proj.Report(sett);
        }

        protected void CanExec(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !isInRun;
        }

        protected void CanExecBreak(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = isInRun;
        }
        #endregion Command handlers
    }
}
