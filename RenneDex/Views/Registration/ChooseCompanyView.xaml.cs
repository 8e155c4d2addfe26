/*
 * Lets the user pick one eligible company from custom radio buttons. Each time the page appears,
 * it rebuilds one button per entry in DataService.EligibleCompanies and keeps those buttons in a
 * list. A button's title is the company's display name, or its company name when the display name
 * is blank. A shared command handler unchecks every other checked button and passes the chosen
 * title to the view model.
 */
using System.Collections.Generic;
using RenneDex.Controls;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services;
using RenneDex.ViewModels.Registration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RadioButton = RenneDex.Controls.RadioButton;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Eligibility;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseCompanyView : ContentPage
    {
        #region CheckedCommand
        /// <summary>
        /// The getter builds a new Command on every read. The handler matches buttons by Title, so
        /// two companies with the same title would both stay checked and both be passed to
        /// ItemSelected.
        /// </summary>
        private Command CheckedCommand => new Command<RadioButton>((btn) =>
        {
            foreach (RadioButton b in radioButtons)
            {
                if (b.IsChecked)
                {
                    if (b.Title != btn.Title)
                    {
                        b.IsChecked = false;
                    } else {
                        // ItemSelected receives the shown title, not the company name kept in
                        // MetaData.
                        viewModel.ItemSelected(b.Title);
                    }
                }
            }
        });
        #endregion

        private readonly ChooseCompanyViewModel viewModel;
        private readonly List<RadioButton> radioButtons = new List<RadioButton>();

        public ChooseCompanyView(ChooseCompanyViewModel vm)
        {
            InitializeComponent();

            // With a null vm, viewModel and the binding context stay unset.
            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing both collections first stops buttons from piling up each time the page
            // reappears.
            radioButtons.Clear();
            MainStack.Children.Clear();

            Style s = null;
            // Without the GenderRadioText resource, the labels get a null style.
            if (Application.Current.Resources.TryGetValue("GenderRadioText", out object style)) {
                s = (Style)style;
            }

            foreach (EligibilityCompany f in DataService.EligibleCompanies){
                RadioButton radioButton = (new RadioButton
                {
                    Title = string.IsNullOrWhiteSpace(f.CompanyDisplayName) ? f.CompanyName : f.CompanyDisplayName,
                    MetaData = f.CompanyName,
                    BorderImageSource = "radioBorder",
                    CheckmarkImageSource = "radioChecked",
                    CheckedChangedCommand = CheckedCommand,
                    LabelStyle = s
                });

                radioButtons.Add(radioButton);

                MainStack.Children.Add(radioButton);
            }
        }
    }
}
