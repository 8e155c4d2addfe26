using RenneDex.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
	/// <summary>
	/// Replaces the ActivityIndicator in UNITYXFM-2582. This control
	/// displays for a fixed timeout which completes when the view model
	/// signals a timeout event.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgressPopup : PopupPage
	{
		ProgressPopupViewModel viewModel = null;

		public ProgressPopup(ProgressPopupViewModel vm)
		{
			InitializeComponent();

			if (vm != null)
			{
				viewModel = vm;
				BindingContext = viewModel;
				viewModel.ProgressCircle = ProgressCircle;
			}

			BackgroundColor = new Color(0, 0, 0, 0.85);
		}

		EventHandler OnCompleteFromParent;
		public void DisplayProgressCircle(int timeout, EventHandler OnComplete = null)
		{
			OnCompleteFromParent = OnComplete;

			viewModel.ProgressComplete += OnComplete;
			viewModel.SetTimeout(timeout);
			viewModel.DisplayProgressCircle();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (viewModel == null)
			{
				viewModel = AutoFacResolver.Resolve<ProgressPopupViewModel>();
				viewModel.ProgressCircle = ProgressCircle;
				BindingContext = viewModel;
			}
		}

		protected override void OnDisappearing()
		{
			if (viewModel != null)
			{
				viewModel.Stop();

				// The caller may add an OnComplete callback on entry. Remove
				// that callback before disposing the view model, so that the
				// completion callback is not reentered.

				if (OnCompleteFromParent != null)
				{
					viewModel.ProgressComplete -= OnCompleteFromParent;
					OnCompleteFromParent = null;
				}

				viewModel.Dispose();
			}
			base.OnDisappearing();
		}
	}
}
