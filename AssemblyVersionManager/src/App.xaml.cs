/*
 * Shows the innermost cause of an unhandled dispatcher exception in a message box, with its
 * message and stack trace. The startup handler is empty.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace AssemblyVersionManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_OnStartup(object sender, StartupEventArgs e)
        {

        }

        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var ex = e.Exception;
            // Follows InnerException links to the deepest exception, so the root cause is shown
            // rather than its wrappers.
            while(ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            MessageBox.Show(string.Format("{0} \n\n Stacktrace:\n{1}", ex.Message, ex.StackTrace));
        }
    }
}
