using Avalonia.Controls;

namespace FenlaVan.Main
{
    /// <summary>
    /// The main window that App opens. To be completed by issue 4.
    /// </summary>
    public partial class WindowsMain : Window
    {
        public WindowsMain()
        {
            InitializeComponent();
        }
    }
}
