using System.Windows;

namespace Quavirix
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Hooks up the embedded-assembly resolver before anything else is loaded.
            Costura.AssemblyLoader.Attach();
        }
    }
}
