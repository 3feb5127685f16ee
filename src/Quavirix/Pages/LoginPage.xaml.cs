/*
 * Login page shown first in the main window's frame. A password that exactly matches a fixed
 * string navigates the hosting frame to the reset page; anything else shows an error and clears
 * the box. Return in the box raises the login button's click, and the exit label ends the program
 * through MainWindow.Window_Close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Quavirix.Pages
{
    /// <summary>
    /// LoginPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();

            tbPassword.Focus();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            lbLoginError.Content = "";
            // The comparison is exact and case-sensitive.
            if (tbPassword.Password.Equals("<LOGIN_PASSWORD>"))
            {
                var navigationService = NavigationService.GetNavigationService(this);
                // The navigation service is null when the page has no navigation host, and then
                // nothing happens.
                navigationService?.Navigate(new Uri("Pages/ResetPage.xaml", UriKind.Relative));
            }
            else
            {
                lbLoginError.Content = "잘못된 비밀번호 입니다";

                Dispatcher.BeginInvoke(new Action(() => tbPassword.Password = ""));
            }
        }

        private void tbPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising the click event reuses btnLogin_Click, so Return and the button check
                // the password the same way.
                btnLogin.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }

        }

        private void lbExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Window_Close();
        }

        private void lbExit_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, which is why MouseLeave sets it
            // back to Arrow.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void lbExit_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }
    }
}
