/*
 * A WPF window that hides itself when asked to close, so it can be shown again, unless doClose was
 * set to true beforehand.
 */
namespace OP710_RT
{
    /// <summary>
    /// Interaction logic for MeasurementsWindow.xaml
    /// </summary>
    public partial class MeasurementsWindow : System.Windows.Window
    {
        public MeasurementsWindow()
        {
            InitializeComponent();
        }

        public bool doClose = false;
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // While doClose is false, cancelling the close keeps the window object alive, so Show
            // can be called on it again.
            if (doClose == false)
            e.Cancel = true;
        }
    }
}
