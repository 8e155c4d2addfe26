/*
 * Shows the bladder education tab by resolving its view model, binding it to the inner content and
 * starting its asynchronous initialization.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels;
using RenneDex.ViewModels.TabbedContent;

namespace RenneDex.Views.TabbedContent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BladderEducationTabView : ContentView
    {
        public BladderEducationTabViewModel ViewModel { get; }

        public BladderEducationTabView()
        {
            InitializeComponent();

            Content.BindingContext = ViewModel = AutoFacResolver.Resolve<BladderEducationTabViewModel>();
            // A constructor cannot await, so initialization is queued on the main thread and
            // completes after this constructor returns.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ViewModel.InitAsync();
            });
        }
    }
}
