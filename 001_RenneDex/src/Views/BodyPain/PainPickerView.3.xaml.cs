using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels;
using Xamarin.Forms.Internals;

namespace RenneDex.Views.BodyPain
{
    public partial class PainPickerView : ContentPage
    {
        public PainPickerView()
        {
            InitializeComponent();
        }
    }
}
