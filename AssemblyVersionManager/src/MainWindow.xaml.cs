/*
 * Runs a WPF window that compares the assembly versions found in a binaries folder with the
 * versions saved for a project, lets the user confirm each difference, and then copies and zips
 * the binaries. The constructor reads up to five folders from the command line and exits when the
 * binaries or project folder is missing. It then fills _assemblyInfos through VersionChecker. That
 * list is the shared state: confirmations edit it, UpdateAssemblyGrid sorts it for display,
 * UpdateCopyBinaries counts its pending rows to gate copying, and SaveConfig writes it back. This
 * code enables the zip button only after a copy, and only when ZipDir existed at startup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AssemblyVersionChecker;
using AssemblyVersionManager.Helper;
using Microsoft.Win32;
using Ionic.Zip;
using Ionic.Zlib;
using AssemblyVersionChecker.Model;

namespace AssemblyVersionManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Static, and replaced by SettingsHelper.LoadSettings in the constructor. Its CopyExcludes
        /// filter the copy, and the settings menu saves it after the dialog reports changes.
        /// </summary>
        public static VersionManagerSettings Settings = new VersionManagerSettings();
        private readonly VersionChecker _versionChecker;
        /// <summary>
        /// Static count of rows that still need confirmation. It is recomputed from _assemblyInfos
        /// on each UpdateCopyBinaries call.
        /// </summary>
        private static int _mismatchingAssemblyCount = 0;

        private readonly List<AssemblyInfo> _assemblyInfos;
        /// <summary>
        /// Set when a confirmation changes _assemblyInfos and cleared by SaveConfig. OnClosing asks
        /// about saving only while it is true.
        /// </summary>
        private bool _dirty;
        private bool _copied;
        /// <summary>
        /// True only when ZipDir existed at construction. A finished copy enables the zip button
        /// only while this is true.
        /// </summary>
        private bool _canZip;
        public string ZipDir { get; set; }
        public string ProjectDir;
        public string BinaryDir;
        public string OutputDir;
        public string ZipToDir;

        public MainWindow()
        {
            // GetCommandLineArgs puts the executable path at index 0, so the positional arguments
            // start at 1 in this order: bindir, projectdir, outputdir, zipdir, ziptodir. Example:
            // three arguments give Length 4, so OutputDir is set while ZipDir and ZipToDir stay
            // null.
            var commandLineArgs = Environment.GetCommandLineArgs();
            if (commandLineArgs.Length > 1)
            {
                BinaryDir = Path.GetFullPath(commandLineArgs[1]);
            }
            if (commandLineArgs.Length > 2)
            {
                ProjectDir = Path.GetFullPath(commandLineArgs[2]);
            }
            if (commandLineArgs.Length > 3)
            {
                OutputDir = Path.GetFullPath(commandLineArgs[3]);
            }
            if (commandLineArgs.Length > 4)
            {
                ZipDir = Path.GetFullPath(commandLineArgs[4]);
            }
            if (commandLineArgs.Length > 5)
            {
                ZipToDir = Path.GetFullPath(commandLineArgs[5]);
            }
            // Only the first two arguments are required. Environment.Exit ends the process before
            // InitializeComponent, so no window is shown.
            if (string.IsNullOrWhiteSpace(BinaryDir) || string.IsNullOrWhiteSpace(ProjectDir))
            {
                MessageBox.Show("Required parameters projectdir or bindir are not passed as parameter! Version Manager will exit...", "Missing Parameters", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(1);
            }
            Settings = SettingsHelper.LoadSettings();
            if (!Directory.Exists(BinaryDir))
            {
                MessageBox.Show("Binaries dir does not exist!", "Missing folder", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(1);
            }
            if (!Directory.Exists(ProjectDir))
            {
                MessageBox.Show("Project dir does not exist!", "Missing Folder", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(1);
            }
            // SaveConfig later writes through this same checker instance, which is bound to
            // ProjectDir and the given file name.
            _versionChecker = new VersionChecker(ProjectDir, "AssemblyInfo.xml");
            // Fills _assemblyInfos, the in-memory list that the grid, the mismatch count and every
            // save use. This runs after the folder checks above.
            _versionChecker.CheckAssemblyVersions(BinaryDir, out _assemblyInfos);
            // Subscribed before the window is shown, so every close passes through the
            // unsaved-changes prompt.
            Closing += OnClosing;

            // Must run before UpdateAssemblyGrid and UpdateCopyBinaries, because they set
            // properties on controls named in the XAML.
            InitializeComponent();
            UpdateAssemblyGrid();
            UpdateCopyBinaries();

            BinariesDirLabel.Content = "BinDir:  " + BinaryDir;
            ProjectDirLabel.Content = "ProjectDir:  " + ProjectDir;
            OutputDirLabel.Content = "OutputDir:  " + OutputDir;
            ZipDirLabel.Content = "ZipDir:  " + ZipDir;
            ZipToDirLabel.Content = "ZipToDir:  " + ZipToDir;
            // Directory.Exists returns false for a null path, so an omitted optional argument also
            // lands here. These labels are set after UpdateCopyBinaries has run, so these texts
            // stay until its next call.
            if(!Directory.Exists(OutputDir))
            {
                OutputDirLabel.Content = "Not configured or not existing";
                CopyBinariesButton.IsEnabled = false;
            }
            if(!Directory.Exists(ZipDir))
            {
                ZipDirLabel.Content = "Not configured or not existing";
                _canZip = false;
            }
            else
            {
                _canZip = true;
            }
            if (!Directory.Exists(ZipToDir))
            {
                ZipToDirLabel.Content = "Not configured or not existing";
            }
        }

        /// <summary>
        /// Yes saves and then lets the window close. No closes without saving. Cancel sets Cancel
        /// so the window stays open.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            if (_dirty)
            {
                MessageBoxResult result = MessageBox.Show(
                    "Do you want so save the configuration?",
                    "Unsaved changes",
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        SaveConfig();
                        break;
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Cancel:
                        cancelEventArgs.Cancel = true;
                        break;
                    default:
                        break;
                }
            }
        }

        private void UpdateAssemblyGrid()
        {
            // Sorts a copy of the list. Rows needing confirmation come first, since descending
            // puts true before false, then rows are ordered by action and name. A new list is
            // assigned on each call, so the grid picks up rows removed from _assemblyInfos.
            var assemblyInfos = _assemblyInfos.OrderByDescending(x => x.NeedsConfirmation).ThenBy(x=>x.Action).ThenBy(x=>x.AssemblyName).ToList();
            AssemblyGrid.ItemsSource = assemblyInfos;
        }

        public void UpdateCopyBinaries()
        {
            bool proceed = true;
            // Example: two rows with NeedsConfirmation true give a count of 2 and a red message,
            // and the copy button stays disabled even when OutputDir exists.
            _mismatchingAssemblyCount = _assemblyInfos.Count(x => x.NeedsConfirmation);
            if (_mismatchingAssemblyCount > 0)
            {
                proceed = false;
                MessageLabel.Content = string.Format(
                    "{0} assembly versions do not match the saved version",
                    _mismatchingAssemblyCount);
                MessageLabel.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                MessageLabel.Content = "Ready";
                MessageLabel.Foreground = new SolidColorBrush(Colors.Green);
            }
            // Copying is enabled only with no pending confirmations and an existing target directory.
            if (Directory.Exists(OutputDir))
            {
                OutputDirLabel.Content = string.Format("\"{0}\"", OutputDir);
                OutputDirLabel.Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                proceed = false;
                OutputDirLabel.Content = "Not configured or not existing";
                OutputDirLabel.Foreground = new SolidColorBrush(Colors.Red);
            }
            CopyBinariesButton.IsEnabled = proceed;
        }

        /// <summary>
        /// Writes the whole in-memory list, including rows that were never changed, then marks the
        /// state clean.
        /// </summary>
        private void SaveConfig()
        {
            _versionChecker.SaveAssemblyVersions(_assemblyInfos);
            _dirty = false;
        }

        private void CopyBinariesButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(string.Format("Copy binaries to:\n\n\"{0}\"", OutputDir), "Copy binaries", MessageBoxButton.OKCancel,
                    MessageBoxImage.Question) ==
                MessageBoxResult.OK)
            {
                // Saves the version list first, so the saved configuration matches the binaries
                // being copied.
                SaveConfig();
                int fileCount = 0;
                // The folder tree is recreated before any file is copied, so every File.Copy
                // target folder exists. String.Replace maps each path from BinaryDir into
                // OutputDir. Example: BinaryDir\x\a.dll becomes OutputDir\x\a.dll.
                foreach (var dir in Directory.GetDirectories(BinaryDir, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(dir.Replace(BinaryDir, OutputDir));
                }
                foreach (string binariesFile in Directory.GetFiles(BinaryDir, "*.*", SearchOption.AllDirectories))
                {
                    if (binariesFile != null)
                    {
                        bool copy = true;
                        // Each exclude pattern is turned into a regex by ToWildCardToRegular and
                        // matched against the file name only, not its folder. One match is enough
                        // to skip the file.
                        foreach (string copyexclude in Settings.CopyExcludes)
                        {
                            if (Regex.IsMatch(Path.GetFileName(binariesFile), copyexclude.ToWildCardToRegular()))
                            {
                                copy = false;
                            }
                        }
                        if (copy)
                        {
                            // Passing true overwrites existing files in OutputDir. fileCount
                            // counts only the files that were actually copied.
                            File.Copy(binariesFile, binariesFile.Replace(BinaryDir, OutputDir), true);
                            fileCount++;
                        }
                    }
                }
                _copied = true;
                if (_canZip)
                {
                    ZipBinariesButton.IsEnabled = true;
                }
                MessageBox.Show(string.Format("{0} files copied", fileCount), "Copy created", MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the grid row's AssemblyInfo. Any other context
            // gives null, and the method only refreshes the views.
            var assemblyInfo = ((FrameworkElement)sender).DataContext as AssemblyInfo;
            if (assemblyInfo != null)
            {
                // REMOVE drops the row, so the next save leaves it out. ADD, UPGRADE and DOWNGRADE
                // accept the current version as the saved one. The refresh below then recounts the
                // pending rows.
                switch (assemblyInfo.Action)
                {
                    case AssemblyActionType.CHECKNOTPERFORMED:
                    case AssemblyActionType.OK:
                        // Returning here skips the refresh, because nothing changed.
                        return;
                    case AssemblyActionType.REMOVE:
                        _dirty = true;
                        _assemblyInfos.Remove(assemblyInfo);
                        break;
                    case AssemblyActionType.ADD:
                    case AssemblyActionType.UPGRADE:
                    case AssemblyActionType.DOWNGRADE:
                        _dirty = true;
                        assemblyInfo.VersionFromConfig = assemblyInfo.CurrentVersion;
                        break;
                    default:
                        break;
                }
            }
            UpdateAssemblyGrid();
            UpdateCopyBinaries();
        }

        private void SaveConfigButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure to save these updates?", "Save changes",
                MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                SaveConfig();
        }

        private void SettingsMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var settingsWindow = new SettingsWindow();
            settingsWindow.ShowDialog();
            // Settings are saved only when the dialog reports changes. UpdateCopyBinaries runs
            // either way, so the copy button follows the current state.
            if (settingsWindow.Dirty)
            {
                SettingsHelper.SaveSettings(Settings);
            }
            UpdateCopyBinaries();
        }

        private void ZipBinariesButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The archive is built from ZipDir, not OutputDir. The .config and .pdb entries are
            // removed in memory before the save dialog opens, so a cancelled dialog writes nothing
            // and the using block disposes the archive.
            using (ZipFile zip = new ZipFile())
            {
                zip.AddDirectory(ZipDir);
                var remove = zip.Entries.Where(x => x.FileName.EndsWith(".config") || x.FileName.EndsWith(".pdb")).ToList();
                zip.RemoveEntries(remove);
                SaveFileDialog saveDialog = new SaveFileDialog();
                if (!string.IsNullOrWhiteSpace(ZipToDir))
                {
                    saveDialog.InitialDirectory = ZipToDir;
                }
                saveDialog.Filter = "Zip Files(*.zip)|*.zip";
                saveDialog.DefaultExt = ".zip";
                saveDialog.OverwritePrompt = true;
                // The suggested name is the prefix plus today's date as yyyyMMdd, which is a
                // four-digit year followed by a two-digit month and day. DefaultExt adds the .zip
                // extension.
                saveDialog.FileName = string.Format("ExampleCorpUpdate_{0:yyyyMMdd}", DateTime.Now);
                var retVal = saveDialog.ShowDialog();
                // ShowDialog returns bool?, so comparing with true treats both null and false as a
                // cancel.
                if (retVal == true && !string.IsNullOrWhiteSpace(saveDialog.FileName))
                {
                    zip.Save(saveDialog.FileName);
                    MessageBox.Show("Binaries successfuly ziped!");
                }
            }
        }
    }
}
