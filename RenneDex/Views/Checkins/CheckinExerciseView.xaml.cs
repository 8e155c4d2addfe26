/*
 * Code-behind for the check-in page: it hands out the drawing and picture controls to outside code
 * and refreshes the instructions scroll view whenever the page appears.
 */
using System;
using System.Timers;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Shapes;
using RenneDex.Controls;

namespace RenneDex.Views.Checkins
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckinExerciseView : ContentPage
    {

       
        private Action onButtonPressed = null;
        private Action onButtonReleased = null;

        /// <summary>
        /// Both properties read and write the fields that the XAML loader fills.
        /// </summary>
        public SVGControl SVGControl { get { return ExerciseSVG; } set {  ExerciseSVG = value; }  }
        public Image PNGControl { get { return Thumbnail; }  set { Thumbnail = value; } }

        public CheckinExerciseView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning to the page refreshes the instructions box
            // too.
            Instructions.ForceUpdate();
        }

    }
}
