/*
 * Builds the registration form in code. A scroll view holds first name, last name, zip code and
 * date of birth fields, with a continue button bound to ContinueCommand below it. The zip code
 * label and field show only while IsZipCodeEnabled is true. Each text field sits in a two-row grid
 * whose frame border colour and error label follow the matching Is...Invalid property. The zip
 * entry and the date picker are registered by name and kept in fields.
 */
using System.Collections.Generic;

using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.Services;
using RenneDex.Strings;

using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;

namespace RenneDex.Views.Registration
{
    public partial class RegistrationLongFormView : ContentPage
    {
        /// <summary>
        /// These fields are assigned at the end of InitializeComponent.
        /// </summary>
        private Entry ZipCodeEntry;
        private DatePicker DateOfBirthPicker;

        private void InitializeComponent()
        {
            var invalidColorConverter = new BoolToInvalidColorConverter();
            var textColorConverter = new BoolToTextColorConverter();

            NavigationPage.SetHasNavigationBar(this, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = GetResource<Color>("view_background");
            ControlTemplate = GetResource<ControlTemplate>("MainPageTemplate");
            Resources.Add("BoolToInvalidColorConverter", invalidColorConverter);
            Resources.Add("BoolToTextColorConverter", textColorConverter);

            var stack = new StackLayout { Spacing = 8 };

            var registerLabel = new Label
            {
                Text = AppResources.Registration_RegisterLabel,
                Style = GetResource<Style>("H2BoldStyle"),
                Margin = new Thickness(20, 0, 20, 25),
                TextColor = GetResource<Color>("GreyScale_Grey_G500"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            stack.Children.Add(registerLabel);

            // First name
            stack.Children.Add(CreateFieldLabel(AppResources.Registration_FirstNameLabel2));

            var firstNameEntry = new Entry
            {
                AutomationId = "FirstNameEntry",
                Style = GetResource<Style>("NewRegEntry"),
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                TabIndex = 0,
                ReturnType = ReturnType.Next
            };
            firstNameEntry.SetBinding(Entry.TextProperty, "FirstName");

            var firstNameGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            firstNameGrid.Children.Add(CreateFieldFrame(firstNameEntry, "IsFirstNameInvalid", invalidColorConverter));
            firstNameGrid.Children.Add(CreateErrorLabel(AppResources.Registration_Name_Invalid, "IsFirstNameInvalid"));
            stack.Children.Add(firstNameGrid);

            // Last name
            stack.Children.Add(CreateFieldLabel(AppResources.Registration_LastNameLabel2));

            var lastNameEntry = new Entry
            {
                AutomationId = "LastNameEntry",
                Style = GetResource<Style>("NewRegEntry"),
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                TabIndex = 1,
                ReturnType = ReturnType.Next
            };
            lastNameEntry.SetBinding(Entry.TextProperty, "LastName");

            var lastNameGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            lastNameGrid.Children.Add(CreateFieldFrame(lastNameEntry, "LastName" == null ? null : "IsLastNameInvalid", invalidColorConverter));
            lastNameGrid.Children.Add(CreateErrorLabel(AppResources.Registration_Name_Invalid, "IsLastNameInvalid"));
            stack.Children.Add(lastNameGrid);

            // Zip code
            var zipCodeLabel = CreateFieldLabel(AppResources.Registration_ZipCodeLabel2);
            zipCodeLabel.SetBinding(IsVisibleProperty, "IsZipCodeEnabled");
            stack.Children.Add(zipCodeLabel);

            var zipCodeEntry = new Entry
            {
                AutomationId = "ZipCodeEntry",
                Keyboard = Keyboard.Numeric,
                Style = GetResource<Style>("NewRegEntry"),
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                TabIndex = 2,
                ReturnType = ReturnType.Next
            };
            zipCodeEntry.SetBinding(Entry.TextProperty, "ZipCode");
            zipCodeEntry.SetBinding(Entry.ReturnCommandProperty, "ZipCodeReturnCommand");
            zipCodeEntry.Focused += ZipCodeEntry_OnFocused;
            zipCodeEntry.Unfocused += ZipCodeEntry_OnUnfocused;
            zipCodeEntry.Behaviors.Add(new MaskedBehavior { Mask = "XXXXX" });

            var zipCodeGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            zipCodeGrid.SetBinding(IsVisibleProperty, "IsZipCodeEnabled");
            zipCodeGrid.Children.Add(CreateFieldFrame(zipCodeEntry, "IsZipCodeInvalid", invalidColorConverter));
            zipCodeGrid.Children.Add(CreateErrorLabel(AppResources.Registration_ZipCode_Invalid, "IsZipCodeInvalid"));
            stack.Children.Add(zipCodeGrid);

            // Date of birth
            stack.Children.Add(CreateFieldLabel(AppResources.Registration_DateOfBirthLabel));

            var dateOfBirthPicker = new DatePicker
            {
                FontSize = 24,
                TabIndex = 3,
                Margin = new Thickness(0),
                AutomationId = "DateOfBirthDatePicker"
            };
            dateOfBirthPicker.SetBinding(DatePicker.DateProperty, "DateOfBirth");
            dateOfBirthPicker.SetBinding(DatePicker.TextColorProperty, new Binding("WasDateOfBirthSelected", converter: textColorConverter));
            dateOfBirthPicker.Focused += DateOfBirthPicker_OnFocused;

            var borderColor = new OnPlatform<Color>();
            borderColor.Platforms.Add(new On
            {
                Platform = new List<string> { "iOS" },
                Value = GetResource<Color>("Grey_04")
            });

            var dateOfBirthFrame = new Frame
            {
                CornerRadius = 3f,
                HasShadow = false,
                IsClippedToBounds = true,
                Margin = new Thickness(16.5, 0),
                Padding = new Thickness(0),
                BorderColor = borderColor,
                Content = dateOfBirthPicker
            };
            stack.Children.Add(dateOfBirthFrame);

            var captionView = new DataTemplateView
            {
                ItemTemplate = GetResource<DataTemplate>("InfoBlockTemplate"),
                Margin = new Thickness(16.5, 0)
            };
            captionView.SetValue(DataTemplateView.ItemProperty, new LocalizedTextComponent
            {
                Style = ParagraphStyle.Caption,
                Text = AppResources.Registration_DateOfBirthCaption
            });
            stack.Children.Add(captionView);

            var scrollView = new BranelinScrollView();
            Grid.SetRow(scrollView, 0);
            scrollView.ScrollableContent.Add(stack);

            // Continue button
            var continueButton = new Button
            {
                Margin = new Thickness(12),
                Text = AppResources.Registration_ContinueButton,
                Style = GetResource<Style>("PrimaryWideButtonN9"),
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(continueButton, 1);
            continueButton.SetBinding(Button.CommandProperty, "ContinueCommand");

            var buttonGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(buttonGrid, 1);
            buttonGrid.Children.Add(continueButton);

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            rootGrid.Children.Add(scrollView);
            rootGrid.Children.Add(buttonGrid);

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ZipCodeEntry", zipCodeEntry);
            if (zipCodeEntry.StyleId == null)
            {
                zipCodeEntry.StyleId = "ZipCodeEntry";
            }
            nameScope.RegisterName("DateOfBirthPicker", dateOfBirthPicker);
            if (dateOfBirthPicker.StyleId == null)
            {
                dateOfBirthPicker.StyleId = "DateOfBirthPicker";
            }
            ZipCodeEntry = zipCodeEntry;
            DateOfBirthPicker = dateOfBirthPicker;

            Content = rootGrid;
        }

        private Label CreateFieldLabel(string text)
        {
            var label = new Label
            {
                Style = GetResource<Style>("HeadlineRegularStyle"),
                Margin = new Thickness(20, 0),
                TextColor = GetResource<Color>("GreyScale_Grey_G500")
            };
            // The text itself is the binding source, so the format adds an asterisk: "First name"
            // shows as "First name*".
            label.SetBinding(Label.TextProperty, new Binding(".", source: text, stringFormat: "{0}*"));
            return label;
        }

        private static Frame CreateFieldFrame(View content, string invalidPath, IValueConverter invalidColorConverter)
        {
            var frame = new Frame
            {
                CornerRadius = 3f,
                HasShadow = false,
                IsClippedToBounds = true,
                Margin = new Thickness(16.5, 0),
                Padding = new Thickness(0),
                Content = content
            };
            // Row 0 holds the field, and row 1 holds the error label from CreateErrorLabel.
            Grid.SetRow(frame, 0);
            // The path resolves against the inherited binding context, and the converter maps the
            // invalid flag to a border colour.
            frame.SetBinding(Frame.BorderColorProperty, new Binding(invalidPath, converter: invalidColorConverter));
            return frame;
        }

        private Label CreateErrorLabel(string text, string invalidPath)
        {
            var label = new Label
            {
                Margin = new Thickness(16.5, 0),
                Text = text,
                TextColor = GetResource<Color>("invalid_red"),
                Style = GetResource<Style>("BodyRegularStyle")
            };
            Grid.SetRow(label, 1);
            label.SetBinding(IsVisibleProperty, invalidPath);
            return label;
        }

        /// <summary>
        /// Page resources win over application resources. A key found in neither throws, and a
        /// value of the wrong type throws InvalidCastException.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }
            return (T)Application.Current.Resources[key];
        }
    }
}
