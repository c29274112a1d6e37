/*
 * A WPF window whose content comes from its XAML markup, loaded on construction.
 */
using System.Windows;

namespace SplashScreenCiviKey
{
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
