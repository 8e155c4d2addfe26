/*
 * Code-behind for the popup: the constructor builds the XAML layout, then hands it the view model
 * that supplies the title, backdrop colour, close command and components list.
 */
using RenneDex.Controls.ViewModels;
using RenneDex.DataAccess.Models;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Controls
{
    /// <summary>
    /// A popup with a title, a close icon and a list of text components.
    /// </summary>
    /// <seealso cref="Rg.Plugins.Popup.Pages.PopupPage" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComponentSmallView
    {
        /// <summary>
        /// Holds the same instance as BindingContext; it is set only in the constructor.
        /// </summary>
        public ComponentViewModel ViewModel { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentSmallView"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public ComponentSmallView(ComponentViewModel viewModel)
        {
            InitializeComponent();
            // The chained assignment stores one object in both places, so the XAML bindings and
            // code reading ViewModel see the same state.
            BindingContext = ViewModel = viewModel;
        }
    }
}
