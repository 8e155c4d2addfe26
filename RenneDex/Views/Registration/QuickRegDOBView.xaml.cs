/*
 * Shows a date-of-birth picker for registration: the constructor gives the picker to the view
 * model, sets it up with the user's culture and links its year return to NextCommand, and each
 * appearance calls SetFirstEntry after a short delay.
 */
using RenneDex.Strings;
using RenneDex.ViewModels.Registration;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickRegDOBView : ContentPage
    {
        public QuickRegDOBView(QuickRegDOBViewModel vm)
        {
            InitializeComponent();
        
            BindingContext = vm;
            vm.DobPicker = DOBPicker;
            DOBPicker.ViewModel.Init(vm.UserCulture);
            DOBPicker.ViewModel.ReturnYearCommand = vm.NextCommand;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.InvokeOnMainThreadAsync(async () =>
            {
                // OnAppearing does not await this task, so SetFirstEntry runs on the main thread
                // about 200 ms after OnAppearing has returned.
                await Task.Delay(TimeSpan.FromMilliseconds(200));
                DOBPicker.ViewModel.SetFirstEntry();
            });
        }
    }
}
