/*
 * Creates the diagnostics page, whose layout comes from XAML compiled at build time, showing the
 * connection's running status.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace evbeRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_DiagnosticsView : ContentPage
    {
        public Page_DiagnosticsView()
        {
            // ContentLabel stays null until this call builds the page's controls.
            InitializeComponent();
            ContentLabel.Text = ((App)Application.Current).ConnMgr.RunningStatus;
        }
    }
}
