/*
 * Picks a time of day from twelve hour buttons, four quarter-hour buttons and AM/PM buttons. The
 * choice lives in its BranelinTimeSelectViewModel (resolved from the container, which seeds it
 * from the stored reminder time); SelectedTime hands it to the page's view model.
 */
using System;
using RenneDex.Controls.ViewModels;
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public partial class BranelinTimeSelectView : ContentView
    {
        private readonly BranelinTimeSelectViewModel _viewModel;

        public BranelinTimeSelectView()
        {
            InitializeComponent();
            _viewModel = AutoFacResolver.Resolve<BranelinTimeSelectViewModel>();
            BindingContext = _viewModel;
        }

        public DateTime SelectedTime => _viewModel.SelectedTime;
    }
}
