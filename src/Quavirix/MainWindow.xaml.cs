/*
 * Hosts the single window: a frame that shows the login and then the reset page, a version label,
 * dragging with the left button, and two shutdown paths. Both paths close the reset page's shared
 * serial port, stop its connection thread if one is alive, and end the process. Window_Exit has an
 * event-handler signature and writes errors to the console. The static Window_Close is called from
 * the pages' exit labels and shows errors in a message box.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Quavirix
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // The frame opens on the login page, which navigates to the reset page once the
            // password matches.
            MainContent.Source = new Uri("Pages/LoginPage.xaml", UriKind.Relative);

            // Shows the version number of the executing assembly.
            LbVersion.Content = Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only called for the left button, because WPF requires the left button to
            // be held down for it.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// 프로그램 종료시 포트도 닫기
        /// </summary>
        private void Window_Exit(object sender, EventArgs e)
        {
            // Failures while closing are caught so that Environment.Exit below still runs.
            try
            {
                if (Pages.ResetPage.SerialPort.IsOpen == true)
                {
                    Pages.ResetPage.SerialPort.Close();
                }

                if (Pages.ResetPage.ConnectionThread != null && Pages.ResetPage.ConnectionThread.IsAlive == true)
                {
                    Pages.ResetPage.ConnectionThread.Interrupt();
                    Pages.ResetPage.ConnectionThread.Abort();
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            Console.WriteLine("Exit");
            // Environment.Exit ends the process even while other foreground threads are still
            // running.
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// 프로그램 종료시 포트도 닫기
        /// </summary>
        public static void Window_Close()
        {
            try
            {
                if (Pages.ResetPage.SerialPort.IsOpen == true)
                {
                    Pages.ResetPage.SerialPort.Close();
                }

                if (Pages.ResetPage.ConnectionThread != null && Pages.ResetPage.ConnectionThread.IsAlive == true)
                {
                    Pages.ResetPage.ConnectionThread.Interrupt();
                    Pages.ResetPage.ConnectionThread.Abort();
                }

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            Console.WriteLine("Exit");
            // Ends the process, so code after any call to Window_Close does not run.
            Environment.Exit(Environment.ExitCode);
        }


    }
}
