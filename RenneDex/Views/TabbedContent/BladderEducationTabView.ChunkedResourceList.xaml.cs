/*
 * Builds the bladder education tab and feeds its resource list in rows of five. The constructor
 * resolves the view model from the container, builds the view tree, then sorts the preloaded
 * resources by SortOrder and chunks them into resourcesView.
 */
using System;
using System.Collections.Generic;
using Autofac;
using RenneDex.Controls;
using RenneDex.Strings;
using RenneDex.ViewModels.TabbedContent;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.TabbedContent
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class BladderEducationTabView : ContentView
    {
        public BladderEducationTabView ()
        {
            BindingContext = App.Container.Resolve<BladderEducationTabViewModel> ();
            InitializeComponent ();

            this.UpdateResourceList (BladderResourceViewModel.Preload! );
        }

        void UpdateResourceList (List<ResourceContainer> lst)
        {
            // The caller's list is sorted in place, so the preloaded list itself stays reordered
            // afterwards.
            lst.Sort ((lhs, rhs) => lhs.SortOrder.CompareTo (rhs.SortOrder));
            List<List<ResourceContainer>> chunkedList = new List<List<ResourceContainer>> ();
            int itemCount = 0;
            int count = lst.Count;
            while (itemCount < count)
            {
                // Full chunks take five items and any remainder becomes one shorter last chunk.
                // For example, 12 items give 0–4, 5–9, then 10–11, and an empty list gives no
                // chunks.
                if (itemCount + 5 <= count) {
                    chunkedList.Add (lst.GetRange (itemCount, 5));
                } else {
                    chunkedList.Add (lst.GetRange (itemCount, count - itemCount));
                    break;
                }
                itemCount += 5;
            }
            resourcesView!.ItemsSource = chunkedList;
        }
    }
}
