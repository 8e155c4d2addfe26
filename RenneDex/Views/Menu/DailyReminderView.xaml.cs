/*
 * Builds the daily reminder settings page entirely in code and binds it to its binding context. A
 * top switch bound to Enabled decides which of two sections shows: the time picker with
 * day-of-week checkboxes, or an info frame. The time, its format, the "every day" box, each
 * weekday box and both buttons bind to properties and commands found by name on that context. The
 * parts are nested inside out and finally placed in a two-row grid, with scrolling content above
 * and a Cancel/Save row below.
 */
using RenneDex.Controls;
using RenneDex.Services;
using RenneDex.Strings;
using Xamarin.Forms;

namespace RenneDex.Views.Menu {
	public partial class DailyReminderView : ContentPage {
		void InitializeComponent () {
			// Looks in the page's own dictionary first and falls back to the application-wide one,
			// so page-level keys override app-level ones. Only BoolInverterConverter is ever added
			// locally, and that happens after several lookups have already run.
			object Resource (string key)
			{
				if (Resources.TryGetValue (key, out var value))
					return value;
				return Application.Current.Resources [key];
			}

			Frame PlainFrame (View content)
			{
				return new Frame {
					HasShadow = false,
					BackgroundColor = (Color)Resource ("view_background"),
					Content = content
				};
			}

			BoxView Separator ()
			{
				return new BoxView {
					HeightRequest = 2,
					Color = Color.White
				};
			}

			// Puts the label on the left and the box on the right through SpaceBetween. It styles
			// and binds the CheckBox passed in rather than creating one, so the page field keeps
			// referring to the same control that ends up on screen.
			FlexLayout CheckRow (string text, CheckBox checkBox, string path)
			{
				var label = new Label {
					Text = text,
					Style = (Style)Resource ("HeadlineRegularStyle"),
					VerticalTextAlignment = TextAlignment.Center
				};
				checkBox.Scale = 1.5;
				checkBox.Color = (Color)Resource ("BranelinPlumP400");
				// The binding path is relative to the page's binding context, so each day's box
				// reads and writes the view-model property named by path.
				checkBox.SetBinding (CheckBox.IsCheckedProperty, path);
				var row = new FlexLayout { JustifyContent = FlexJustify.SpaceBetween };
				row.Children.Add (label);
				row.Children.Add (checkBox);
				return row;
			}

			NavigationPage.SetHasNavigationBar (this, false);
			// The page's content is shown through this control template, which may wrap it with
			// shared chrome.
			ControlTemplate = (ControlTemplate)Resource ("MainPageTemplate");
			SetValue (Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
			BackgroundColor = (Color)Resource ("view_background");
			// One converter instance is registered under a key and is also passed straight into
			// the disabled-section binding below.
			var boolInverterConverter = new BoolInverterConverter ();
			Resources.Add ("BoolInverterConverter", boolInverterConverter);

			RemindersOnOffLabel = new Label { Style = (Style)Resource ("BodyRegularStyle") };
			RemindersOnOffLabel.SetBinding (Label.TextProperty, "RemindersToggleTitle");
			Toggle = new Switch { Scale = 1.25 };
			// Switch.IsToggled binds two-way by default, so flipping the switch writes Enabled
			// back and also raises Toggled for the handler attached next.
			Toggle.SetBinding (Switch.IsToggledProperty, "Enabled");
			Toggle.Toggled += Toggle_OnToggled;
			ReminderLabelFlexLayout = new FlexLayout { JustifyContent = FlexJustify.SpaceBetween };
			ReminderLabelFlexLayout.Children.Add (RemindersOnOffLabel);
			ReminderLabelFlexLayout.Children.Add (Toggle);

			TimePicker = new Xamarin.Forms.TimePicker {
				Style = (Style)Resource ("H1BoldStyle"),
				HorizontalOptions = LayoutOptions.Center,
				TextColor = (Color)Resource ("SystemBlueB400")
			};
			TimePicker.SetBinding (Xamarin.Forms.TimePicker.TimeProperty, "ReminderTime");
			// Both the time and its display format come from the view model, so the picker's text
			// follows whatever TimeFormat supplies.
			TimePicker.SetBinding (Xamarin.Forms.TimePicker.FormatProperty, "TimeFormat");
			var editLabel = new Label {
				Text = AppResources.Reminders_Edit,
				HorizontalOptions = LayoutOptions.Center,
				Style = (Style)Resource ("BodyBoldStyle"),
				TextColor = (Color)Resource ("Grey_03")
			};
			var timeStack = new StackLayout ();
			timeStack.Children.Add (TimePicker);
			timeStack.Children.Add (editLabel);

			EveryDay = new CheckBox ();
			var everyDayStack = new StackLayout ();
			everyDayStack.Children.Add (CheckRow (AppResources.Reminders_EveryDay, EveryDay, "EveryDay"));

			Monday = new CheckBox ();
			Tuesday = new CheckBox ();
			Wednesday = new CheckBox ();
			Thursday = new CheckBox ();
			Friday = new CheckBox ();
			Saturday = new CheckBox ();
			Sunday = new CheckBox ();
			var daysStack = new StackLayout ();
			daysStack.Children.Add (CheckRow (AppResources.Reminders_Monday, Monday, "Monday"));
			daysStack.Children.Add (CheckRow (AppResources.Reminders_Tuesday, Tuesday, "Tuesday"));
			daysStack.Children.Add (CheckRow (AppResources.Reminders_Wednesday, Wednesday, "Wednesday"));
			daysStack.Children.Add (CheckRow (AppResources.Reminders_Thursday, Thursday, "Thursday"));
			daysStack.Children.Add (CheckRow (AppResources.Reminders_Friday, Friday, "Friday"));
			daysStack.Children.Add (CheckRow (AppResources.Reminders_Saturday, Saturday, "Saturday"));
			// The Sunday row is kept in a variable so it alone gets a 20-unit bottom margin, which
			// spaces the end of the day list from the frame edge.
			var sundayRow = CheckRow (AppResources.Reminders_Sunday, Sunday, "Sunday");
			sundayRow.Margin = new Thickness (0, 0, 0, 20);
			daysStack.Children.Add (sundayRow);

			var daysSection = new StackLayout ();
			daysSection.Children.Add (PlainFrame (everyDayStack));
			daysSection.Children.Add (Separator ());
			daysSection.Children.Add (PlainFrame (daysStack));

			RemindersStack = new StackLayout { VerticalOptions = LayoutOptions.Start };
			RemindersStack.Children.Add (PlainFrame (timeStack));
			RemindersStack.Children.Add (Separator ());
			RemindersStack.Children.Add (daysSection);

			var enabledStack = new StackLayout ();
			// This section shows only while Enabled is true.
			enabledStack.SetBinding (IsVisibleProperty, "Enabled");
			enabledStack.Children.Add (RemindersStack);

			InfoIcon = new SVGControl {
				AutomationId = "InfoIcon",
				Margin = new Thickness (6, 6, 10, 10),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start
			};
			var disabledLabel = new DefaultBranelinLabel {
				Text = AppResources.Reminders_Disabled,
				FontSize = 18,
				FontAttributes = FontAttributes.None,
				LineHeight = 1.4,
				Margin = new Thickness (0, 2, 6, 6)
			};
			var disabledContent = new StackLayout { Orientation = StackOrientation.Horizontal };
			disabledContent.Children.Add (InfoIcon);
			disabledContent.Children.Add (disabledLabel);
			var disabledFrame = new Frame {
				BackgroundColor = (Color)Resource ("branelin_green_8"),
				HasShadow = false,
				CornerRadius = 5,
				Padding = new Thickness (10),
				Margin = new Thickness (16.5, 0),
				Content = disabledContent
			};
			var disabledStack = new StackLayout ();
			// This uses the same Enabled value passed through BoolInverterConverter, so it is
			// driven opposite to enabledStack.
			disabledStack.SetBinding (IsVisibleProperty, new Binding ("Enabled", converter: boolInverterConverter));
			disabledStack.Children.Add (disabledFrame);

			var contentStack = new StackLayout ();
			contentStack.Children.Add (Separator ());
			contentStack.Children.Add (PlainFrame (ReminderLabelFlexLayout));
			contentStack.Children.Add (enabledStack);
			contentStack.Children.Add (disabledStack);

			var scrollView = new BranelinScrollView ();
			// Row 0 is the 9-star row, so the scrolling content takes most of the height.
			Grid.SetRow (scrollView, 0);
			scrollView.ScrollableContent.Add (contentStack);

			CancelButton = new Button {
				Text = AppResources.Reminders_Cancel,
				Style = (Style)Resource ("SecondaryButtonN9"),
				Margin = new Thickness (10, 0, 10, 0),
				FontSize = 20
			};
			// Both buttons get grow 1, so they split the row's spare width equally.
			FlexLayout.SetGrow (CancelButton, 1);
			CancelButton.SetBinding (Button.CommandProperty, "BackCommand");

			SaveButton = new Button {
				Text = AppResources.Reminders_Save,
				Style = (Style)Resource ("PrimaryButtonN9"),
				Margin = new Thickness (0, 0, 10, 0),
				FontSize = 20
			};
			FlexLayout.SetGrow (SaveButton, 1);
			SaveButton.SetBinding (Button.CommandProperty, "SaveCommand");

			var buttonRow = new FlexLayout {
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.Center,
				Direction = FlexDirection.Row,
				JustifyContent = FlexJustify.SpaceBetween
			};
			buttonRow.Children.Add (CancelButton);
			buttonRow.Children.Add (SaveButton);

			var buttonStack = new StackLayout ();
			// Row 1 is the 1-star row holding the buttons, so they stay outside the scroll area.
			Grid.SetRow (buttonStack, 1);
			buttonStack.Children.Add (buttonRow);

			// Star heights split the grid's height 9:1 after the 20-unit bottom margin. For
			// example, 800 units of space give 720 to the content and 80 to the buttons.
			var grid = new Grid {
				Margin = new Thickness (0, 0, 0, 20),
				RowDefinitions = {
					new RowDefinition { Height = new GridLength (9, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
				}
			};
			grid.Children.Add (scrollView);
			grid.Children.Add (buttonStack);

			// Content is assigned only after the whole tree is built, so the page takes the
			// finished grid in one step.
			Content = grid;
		}
	}
}
