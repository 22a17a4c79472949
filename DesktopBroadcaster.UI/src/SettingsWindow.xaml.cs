using System.Windows;
using DesktopBroadcaster.UI.Cef;

namespace DesktopBroadcaster.UI
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow
    {
        /// <summary>
        /// Sizes to half the primary screen's dimensions, e.g. a 1920x1080 screen gives a 960x540
        /// window.
        /// </summary>
        public SettingsWindow()
        {
            Width = SystemParameters.PrimaryScreenWidth / 2;
            Height = SystemParameters.PrimaryScreenHeight / 2;

            // Browser is only created here, so the menu handler must be assigned after this call.
            InitializeComponent();

            //Suppress context (right-click) menu
            Browser.MenuHandler = new ContextMenuHandler();
        }
    }
}
