/*
 * Builds, in code, a view that shows a LocalizedTextComponent as a vertical list of rows, each a
 * bold "n." label beside the entry text converted from markdown. The outer LoadDataTemplate binds
 * the component to BindableLayout.ItemsSource through ToNumberedListConverter and hands each item
 * to NumberedListItemTemplate.LoadDataTemplate, which builds one row. Both loaders get styles and
 * converters from ProvideStaticResource, passing a chain from WithParents so the lookup can climb
 * from the element up through its ancestors. parentValues and root are copied from the outer
 * loader into the item loader, so they must be set before the outer LoadDataTemplate runs.
 */
using System;
using System.Reflection;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using RenneDex.Models.BuiltIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace RenneDex {
	public partial class DataTemplatesResourceDictionary : global::Xamarin.Forms.ResourceDictionary {
		private sealed partial class NumberedListBoldTemplate {
			/// <summary>
			/// Returns a new view on each call, so every use of the template gets its own layout
			/// and bindings.
			/// </summary>
			internal object LoadDataTemplate() {
				var view = new ContentView();
				var nameScope = new NameScope();
				// A fresh name scope per instance keeps names inside one rendered copy apart from
				// the names in other copies.
				NameScope.SetNameScope(view, nameScope);
				var layout = new StackLayout();
				var itemsBinding = new BindingExtension();

				view.Style = (Style)ProvideStaticResource("BulletComponentStyle", WithParents(parentValues, view), VisualElement.StyleProperty, nameScope, 332, 22);
				layout.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);

				itemsBinding.Converter = (IValueConverter)ProvideStaticResource("ToNumberedListConverter", WithParents(parentValues, itemsBinding, layout, view), typeof(BindingExtension).GetRuntimeProperty("Converter"), nameScope, 334, 26);
				// Path "." binds the whole binding context, and the typed getter returns it
				// unchanged with true to mark it resolved; there are no handlers because no nested
				// property is watched.
				itemsBinding.Path = ".";
				itemsBinding.TypedBinding = new TypedBinding<LocalizedTextComponent, LocalizedTextComponent>(GetComponent, null, null);
				// The converter, not the binding, turns the component into the list of items the
				// layout repeats.
				layout.SetBinding(BindableLayout.ItemsSourceProperty, ((IMarkupExtension<BindingBase>)itemsBinding).ProvideValue(null));

				var itemTemplate = new DataTemplate();
				// The row loader receives a chain with the item template, layout and view in
				// front, so row lookups still reach the same ancestors.
				var itemTemplateLoader = new NumberedListItemTemplate {
					parentValues = WithParents(parentValues, itemTemplate, layout, view),
					root = root
				};
				((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
				layout.SetValue(BindableLayout.ItemTemplateProperty, itemTemplate);

				view.SetValue(ContentView.ContentProperty, layout);
				return view;
			}

			private static (LocalizedTextComponent, bool) GetComponent(LocalizedTextComponent component) {
				return (component, true);
			}

			/// <summary>
			/// New values go first and existing parents after, nearest element first: parents [a,
			/// b] with values [x, y] gives [x, y, a, b]. A null parents array throws.
			/// </summary>
			private static object[] WithParents(object[] parents, params object[] values) {
				var result = new object[values.Length + parents.Length];
				values.CopyTo(result, 0);
				parents.CopyTo(result, values.Length);
				return result;
			}

			/// <summary>
			/// Assembles the services StaticResourceExtension needs: the target and parent chain to
			/// search, a type resolver for the markup's prefixes, and a source position for error
			/// reports. Callers cast the result, so a resource of the wrong type throws
			/// InvalidCastException.
			/// </summary>
			private static object ProvideStaticResource(string key, object[] targetAndParents, object targetProperty, INameScope nameScope, int line, int position) {
				var extension = new StaticResourceExtension { Key = key };
				var valueTarget = new SimpleValueTargetProvider(targetAndParents, targetProperty, nameScope);
				var namespaces = new XmlNamespaceResolver();
				namespaces.Add("", "http://xamarin.com/schemas/2014/forms");
				namespaces.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
				namespaces.Add("strings", "clr-namespace:RenneDex.Strings;assembly=RenneDex");
				namespaces.Add("builtIn", "clr-namespace:RenneDex.Models.BuiltIn;assembly=RenneDex");
				namespaces.Add("controls", "clr-namespace:RenneDex.Controls;assembly=RenneDex");
				namespaces.Add("models", "clr-namespace:RenneDex.DataAccess.Models;assembly=RenneDex.DataAccess");

				var serviceProvider = new XamlServiceProvider();
				serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
				serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
				serviceProvider.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(namespaces, typeof(DataTemplatesResourceDictionary).GetTypeInfo().Assembly));
				serviceProvider.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(line, position)));
				return ((IMarkupExtension)extension).ProvideValue(serviceProvider);
			}

			internal sealed class NumberedListItemTemplate {
				internal object[] parentValues;
				internal DataTemplatesResourceDictionary root;

				public NumberedListItemTemplate() {
				}

				internal object LoadDataTemplate() {
					var view = new ContentView();
					var nameScope = new NameScope();
					NameScope.SetNameScope(view, nameScope);
					var layout = new StackLayout();
					var indexLabel = new Label();
					var indexBinding = new BindingExtension();
					var textLabel = new DefaultBranelinLabel();
					var textBinding = new BindingExtension();

					layout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

					// For Index 3 the label reads "3.".
					indexBinding.StringFormat = "{0}.";
					indexBinding.Path = "Index";
					// The handler entry watches changes to "Index" on the item itself, so the
					// label updates when Index is raised as changed.
					indexBinding.TypedBinding = new TypedBinding<NumberedListItem, int>(GetIndex, SetIndex, new[] {
						new Tuple<Func<NumberedListItem, object>, string>(GetItem, "Index")
					});
					indexLabel.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)indexBinding).ProvideValue(null));
					indexLabel.Style = (Style)ProvideStaticResource("BodyBoldStyle", WithParents(parentValues, indexLabel, layout, view), VisualElement.StyleProperty, nameScope, 340, 40);
					layout.Children.Add(indexLabel);

					textBinding.Converter = (IValueConverter)ProvideStaticResource("StringToMarkdownConverter", WithParents(parentValues, textBinding, textLabel, layout, view), typeof(BindingExtension).GetRuntimeProperty("Converter"), nameScope, 341, 61);
					textBinding.Path = "Value";
					textBinding.TypedBinding = new TypedBinding<NumberedListItem, string>(GetText, SetText, new[] {
						new Tuple<Func<NumberedListItem, object>, string>(GetItem, "Value")
					});
					textLabel.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)textBinding).ProvideValue(null));
					// The text label uses the same bold style as the number.
					textLabel.Style = (Style)ProvideStaticResource("BodyBoldStyle", WithParents(parentValues, textLabel, layout, view), VisualElement.StyleProperty, nameScope, 342, 61);
					// Set as a local value, so it takes precedence over any AutoSizeText the style
					// sets.
					textLabel.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
					layout.Children.Add(textLabel);

					view.SetValue(ContentView.ContentProperty, layout);
					return view;
				}

				private static (int, bool) GetIndex(NumberedListItem item) {
					if (item != null) {
						return (item.Index, true);
					}
					// A null item yields (0, false), telling the binding no value was found.
					return default((int, bool));
				}

				private static void SetIndex(NumberedListItem item, int value) {
					if (item != null) {
						item.Index = value;
					}
				}

				private static object GetItem(NumberedListItem item) {
					return item;
				}

				private static (string, bool) GetText(NumberedListItem item) {
					if (item != null) {
						return (item.Value, true);
					}
					// Same rule as GetIndex: a null item yields (null, false).
					return default((string, bool));
				}

				private static void SetText(NumberedListItem item, string value) {
					if (item != null) {
						item.Value = value;
					}
				}
			}
		}

		private sealed partial class NumberedListBoldTemplate {
			/// <summary>
			/// The same two fields the template loaders carry: the ancestor chain for resource
			/// lookups and the owning dictionary.
			/// </summary>
			internal object[] parentValues;
			internal DataTemplatesResourceDictionary root;

			public NumberedListBoldTemplate() {
			}
		}
	}
}
