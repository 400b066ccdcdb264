/*
 * Creates the diagnostics page, whose layout comes from XAML compiled at build time.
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
        }
    }
}
