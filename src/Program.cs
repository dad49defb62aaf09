using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SimpleMousePendantLoader
{
    internal static class Program
    {
        /// <summary>
        /// Starts the loader: a packaged loader when the executable carries a package, the plain
        /// loader otherwise. Form1 marks the process DPI aware itself, after its controls are
        /// built, so Main does not.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Loader mode must be set before anything else reads a text, or Localization would
            // write language files beside the executable.
            Localization.InitializeForLoader();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            Form1 form;
            try
            {
                Form1PreviewOptions options;
                form = ExportedLoaderPackage.TryLoadFromCurrentExecutable(out options) ? new Form1(options, false) : new Form1();
            }
            catch (Exception ex)
            {
                ReportError(true, ex);
                return;
            }

            Application.Run(form);
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ReportError(false, e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ReportError(false, (Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Writes the full error to a log file, which keeps only the latest error, and shows its
        /// path and the message with the startup or runtime error text.
        /// </summary>
        private static void ReportError(bool startup, Exception error)
        {
            // The log goes where the loader keeps its other files, or to the temp folder when
            // there is no local application data folder.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Path.GetTempPath();
            }

            string logPath = Path.Combine(folder, "SimpleMousePendantLoader", "loader-error.log");
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                File.WriteAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + error);
            }
            catch
            {
            }

            string message = startup
                ? Localization.Format("loader.startupError", "挂件加载器启动失败，已写入日志：\n{0}\n\n{1}", logPath, error.Message)
                : Localization.Format("loader.runtimeError", "挂件加载器运行时出错，已写入日志：\n{0}\n\n{1}", logPath, error.Message);
            string title = startup
                ? Localization.Text("loader.startupErrorTitle", "启动错误")
                : Localization.Text("loader.runtimeErrorTitle", "运行错误");
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
