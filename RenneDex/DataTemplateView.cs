/*
 * Displays one object by inflating a template for it and making the result its content. Setting
 * either the item or the template rebuilds the content from scratch, so the two may be set in any
 * order. Until both are non-null, the view stays empty. A template selector is asked to pick the
 * concrete template for each item.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
namespace RenneDex
{
	public class DataTemplateView : ContentView
	{
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(propertyName: nameof(ItemTemplate), returnType: typeof(DataTemplate), declaringType: typeof(DataTemplateView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty ItemProperty = BindableProperty.Create(propertyName: nameof(Item), returnType: typeof(object), declaringType: typeof(DataTemplateView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnPropertyChanged);


        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is DataTemplateView navView)
                navView.BuildItem();
        }

        void BuildItem()
        {
            if (Item == null || ItemTemplate == null)
            {
                Content = null;
                return;
            }

            try
            {

                Content = CreateTemplateForItem(Item, ItemTemplate);
            }
            catch (Exception)
            {
                // Any failure while selecting or inflating the template leaves the view empty
                // rather than passing the exception on.
                Content = null;
            }
        }



        static Xamarin.Forms.View CreateTemplateForItem(object item, Xamarin.Forms.DataTemplate itemTemplate)
        {
            // The selector gets no container, so its choice can depend only on the item.
            DataTemplate layout = itemTemplate is DataTemplateSelector templateSelector ? templateSelector.SelectTemplate(item, null) : itemTemplate;

            if (layout == null)
            {
                return null;
            }

            var view = layout.CreateContent() as View;

            // Template content that is not a View, such as a cell, falls back to the item's text.
            if (view == null)
                return new Label { Text = item.ToString() };

            view.BindingContext = item;
            return view;
        }
    }
}
