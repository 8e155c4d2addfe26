/*
 * Backs the hint page: it exposes the page's SVG control and calls ForceUpdate(0) on the scroll
 * view each time the page appears.
 */
using RenneDex.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Checkins
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CheckinHintView : ContentPage
	{
        /// <summary>
        /// Setting this replaces only the field reference; the SVG control already placed in the
        /// page layout stays there.
        /// </summary>
        public SVGControl SVGControl
        {
            get => svg;
            set => svg = value;
        }
		public CheckinHintView ()
		{
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            BranelinScrollView.ForceUpdate(0);
        }
	}
}
