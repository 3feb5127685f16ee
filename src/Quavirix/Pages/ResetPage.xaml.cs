using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Quavirix.Pages
{
    /// <summary>
    /// ResetPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ResetPage : Page
    {
        /// <summary>
        /// Static so MainWindow can close it on exit; every ResetPage instance shares this one
        /// port.
        /// </summary>
        public static SerialPort SerialPort = new SerialPort();

        public static Thread ConnectionThread = null;

        /// <summary>
        /// Text received since the last reset, so a reply split over several chunks is still matched.
        /// </summary>
        private string received = "";

        public ResetPage()
        {
            InitializeComponent();

            Port_Refresh();
        }

        private void Port_Refresh()
        {
            comPort.Items.Clear(); // 현재 컴보 박스 내용 제거

            // With no ports found, the box stays empty and nothing is selected.
            foreach (string portName in SerialPort.GetPortNames())
            {
                comPort.Items.Add(portName);
            }

            if (comPort.Items.Count > 0)
            {
                comPort.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 데이터를 수신 했을때
        /// </summary>
        private void serialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // DataReceived is raised on a secondary thread, so the read and the label updates are
            // queued to the UI thread.
            Dispatcher.BeginInvoke(new Action(() => {
                // Each chunk is added to the text received since the last reset, so a marker split
                // over two chunks is still matched.
                string msg = SerialPort.ReadExisting();
                received += msg;

                Console.WriteLine(msg);
                if (received.Contains("Device reset"))
                {
                    lbResetStatus.Foreground = new SolidColorBrush(Color.FromRgb(5, 95, 155));
                    lbResetStatus.Content = "리셋에 성공하였습니다.";
                }
                // Both checks run independently; if the text holds both strings, the failure text
                // wins because it is written last.
                if (received.Contains("Password not confirmed"))
                {
                    lbResetStatus.Foreground = new SolidColorBrush(Color.FromRgb(229, 50, 44));
                    lbResetStatus.Content = "리셋에 실패하였습니다.";
                }
            }));
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnReset.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            lbResetStatus.Content = "";
            received = "";

            // The password goes first, ended by a carriage return, and the reset command follows.
            // The two sleeps block the UI thread for about 2 × 200 = 400 ms, and replies appear
            // only after this handler returns.
            try
            {
                SerialPort.Write(tbPassword.Password + "\r");

                // Gives the device time to handle the password before the command follows.
                Thread.Sleep(200);

                SerialPort.Write("\r");
                SerialPort.Write("reset\r");

                Thread.Sleep(200);

                SerialPort.Write("\r");
            }
            catch (Exception ex)
            {
                // The port was closed or lost, e.g. the device was unplugged after connecting.
                MessageBox.Show(ex.Message);
            }
        }

        private void lbExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Window_Close();
        }

        private void lbExit_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void lbExit_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            Port_Refresh();
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Settings are applied only while the port is closed, because SerialPort throws if
            // PortName changes on an open port.
            if (SerialPort.IsOpen == false)
            {
                // 115200 baud, 8 data bits, no parity, one stop bit; these must match the device's
                // serial settings.
                SerialPort.BaudRate = 115200;
                SerialPort.DataBits = 8;
                SerialPort.Parity = Parity.None;
                SerialPort.StopBits = StopBits.One;
                SerialPort.ReadTimeout = 500;
                SerialPort.WriteTimeout = 500;
                // Removed first so that connecting again does not add the handler twice.
                SerialPort.DataReceived -= serialPort_DataReceived;
                SerialPort.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);

                try
                {
                    // Set inside the try: an empty name, as when no port was found, throws here.
                    SerialPort.PortName = comPort.Text;
                    SerialPort.Open();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n프로그램을 종료 합니다.");
                    // Window_Close ends the process, so a bad port name or a failed open never
                    // reaches the lines below.
                    MainWindow.Window_Close();
                }

                lbStatus.Content = SerialPort.PortName + " 에 연결되었습니다.";
                tbPassword.IsEnabled = true;
                btnReset.IsEnabled = true;
                tbPassword.Focus();
            }

            lbStatus.Content = SerialPort.PortName + " 에 연결되었습니다.";
            tbPassword.IsEnabled = true;
            btnReset.IsEnabled = true;
            tbPassword.Focus();
        }
    }
}
