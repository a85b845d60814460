/*
 * Edits MainWindow.Settings.CopyExcludes as text, one pattern per line: the constructor fills the
 * box, and saving writes the lines back, sets Dirty and closes the window.
 */
using System;
using System.Linq;
using System.Windows;

namespace AssemblyVersionManager
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// True once the edited settings were saved into MainWindow.Settings.
        /// </summary>
        public bool Dirty { get; private set; }

        public SettingsWindow()
        {
            InitializeComponent();
            CopyExcludesTextBox.Text = string.Join(Environment.NewLine, MainWindow.Settings.CopyExcludes);
        }

        private void SaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Splitting on CR and LF separately leaves empty pieces between them, which the trim
            // and length filter drop along with blank lines, so "a\r\n\r\nb" becomes a and b.
            MainWindow.Settings.CopyExcludes = CopyExcludesTextBox.Text
                .Split('\r', '\n')
                .Select(x => x.Trim())
                .Where(x => x.Length > 0)
                .ToList();
            Dirty = true;
            Close();
        }
    }
}
