/*
 * Builds a compiled-XAML step screen that passes its view model to the base step view and binds
 * the loaded content to that same model.
 */
namespace RenneDex.Views.Bladder {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CustomNighttimeNormalLessonStepView : global::RenneDex.Views.Bladder.BaseStepView {
        
        public CustomNighttimeNormalLessonStepView(global::RenneDex.ViewModels.Bladder.CustomNighttimeNormalLessonStepViewModel viewModel) : 
                base(viewModel) {
            this.InitializeComponent();
            // Set after InitializeComponent, so the content built from the XAML exists to take the
            // binding.
            base.Content.BindingContext = viewModel;
        }
    }
}
