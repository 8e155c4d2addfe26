/*
 * Builds the view for one progress detail item: a padded vertical stack holding a bound headline
 * label and a bound body label, whose text colour follows three visual states. Every style and
 * colour comes from GetStaticResource, which walks parentValues and then the application
 * resources. parentValues must therefore be set before LoadDataTemplate runs.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using RenneDex.Models.BuiltIn;

namespace RenneDex
{
	public partial class DataTemplatesResourceDictionary : ResourceDictionary
	{
		private sealed partial class ProgressDetailItemTemplate
		{
			internal object LoadDataTemplate()
			{
				var headline = new Label();
				var body = new Label();
				var layout = new StackLayout();
				var view = new ContentView();

				var nameScope = new NameScope();
				// The labels are registered in this scope because the state setters below find
				// their targets by the names "Headline" and "Body".
				NameScope.SetNameScope(view, nameScope);
				((INameScope)nameScope).RegisterName("Headline", headline);
				if (headline.StyleId == null)
				{
					headline.StyleId = "Headline";
				}
				((INameScope)nameScope).RegisterName("Body", body);
				if (body.StyleId == null)
				{
					body.StyleId = "Body";
				}

				layout.BackgroundColor = (Color)GetStaticResource("view_background");
				layout.Orientation = StackOrientation.Vertical;
				// Left 25, top 0, right 25, bottom 50.
				layout.Padding = new Thickness(25, 0, 25, 50);

				var progressStates = new VisualStateGroup { Name = "ProgressStates" };
				// Previous and Future share one colour key, so only Current looks different.
				progressStates.States.Add(CreateProgressState("Previous", "GreyScale_Grey_G100"));
				progressStates.States.Add(CreateProgressState("Current", "GreyScale_Grey_G500"));
				progressStates.States.Add(CreateProgressState("Future", "GreyScale_Grey_G100"));
				var stateGroups = new VisualStateGroupList { progressStates };
				layout.SetValue(VisualStateManager.VisualStateGroupsProperty, stateGroups);

				headline.SetBinding(Label.TextProperty, nameof(ProgressDetailItem.Header));
				headline.Style = (Style)GetStaticResource("HeadlineBoldStyle");
				layout.Children.Add(headline);

				body.SetBinding(Label.TextProperty, nameof(ProgressDetailItem.Body));
				body.Style = (Style)GetStaticResource("BodyRegularStyle");
				layout.Children.Add(body);

				view.Content = layout;
				return view;
			}

			/// <summary>
			/// Each state gets two setters, one per label, both reading the same colour key. The
			/// resource is looked up once for each setter.
			/// </summary>
			private VisualState CreateProgressState(string name, string colorKey)
			{
				var state = new VisualState { Name = name };
				state.Setters.Add(new Setter
				{
					Property = Label.TextColorProperty,
					Value = GetStaticResource(colorKey),
					TargetName = "Headline"
				});
				state.Setters.Add(new Setter
				{
					Property = Label.TextColorProperty,
					Value = GetStaticResource(colorKey),
					TargetName = "Body"
				});
				return state;
			}

			private object GetStaticResource(string key)
			{
				// A null parentValues throws here. The first element in the chain that holds the
				// key wins: a chain of [view, dictionary] searches the view's resources before the
				// dictionary.
				foreach (var parent in parentValues)
				{
					if (parent is VisualElement element && element.Resources.TryGetValue(key, out var providerValue))
					{
						return providerValue;
					}
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
					{
						return dictionaryValue;
					}
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
				{
					return applicationValue;
				}
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
