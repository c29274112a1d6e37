/*
 * Code-behind for a WPF window; its layout is defined in XAML.
 */
namespace JALDATIX.StandardPlugins.CommonTimerWindow
{
    public partial class TimerWindow : System.Windows.Window
    {
        public TimerWindow()
        {
            // Loads the XAML layout; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
