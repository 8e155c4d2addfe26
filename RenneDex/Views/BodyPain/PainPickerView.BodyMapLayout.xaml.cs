/*
 * Builds the pain picker page in code: a scroll view holds the instructions, one check box per
 * body area on up to three indent levels, and a submit button. Each box reports to its own change
 * handler. A nested box is visible only while the most recently built box one level above it is
 * ticked, so the order of the list decides which box a part follows.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels;
using Xamarin.Forms.Internals;
using System;
using DevExpress.XamarinForms.Editors;
using RenneDex.Controls;
using RenneDex.Strings;

namespace RenneDex.Views.BodyPain
{
    public partial class PainPickerView : ContentPage
    {
        /// <summary>
        /// InitializeComponent fills these fields; they stay null until it has run.
        /// </summary>
        private CheckEdit Back, UpperBack, LowerBack, Hips, LeftHip, RightHip, Legs, UpperLeg, UpperLegLeft, UpperLegRight,
            Knee, KneeLeft, KneeRight, LowerLeg, LowerLegLeft, LowerLegRight, Ankles, LeftAnkle, RightAnkle,
            Feet, LeftFoot, RightFoot, Other;
        private DefaultBranelinButton SubmitButton;
        private BranelinScrollView BranelinScrollView;

        public PainPickerView()
        {
            InitializeComponent();
        }

        // the body map as a list of pain points: each area, its parts indented below it and shown while it is ticked
        private void InitializeComponent()
        {
            var areas = new CheckEdit[3];
            CheckEdit Point(string label, EventHandler changed, int level)
            {
                var point = new CheckEdit { Label = label, Margin = new Thickness(20 * level, 0, 0, 0) };
                point.CheckedChanged += changed;
                if (level > 0)
                    point.SetBinding(IsVisibleProperty, new Binding(nameof(CheckEdit.IsChecked), source: areas[level - 1]));
                return areas[level] = point;
            }

            BranelinScrollView = new BranelinScrollView();
            SubmitButton = new DefaultBranelinButton { Text = AppResources.PainPicker_OkButton, AutomationId = "PainPickerSubmitButton" };
            SubmitButton.Clicked += SubmitButton_OnClicked;
            foreach (var view in new View[]
            {
                new DefaultBranelinLabel { Text = AppResources.PainPicker_Instructions },
                Back = Point(AppResources.PainPicker_UI_Back, Back_OnCheckedChanged, 0),
                UpperBack = Point(AppResources.PainPicker_UI_UpperBack, UpperBack_OnCheckedChanged, 1),
                LowerBack = Point(AppResources.PainPicker_UI_LowerBack, LowerBack_OnCheckedChanged, 1),
                Hips = Point(AppResources.PainPicker_UI_Hips, Hips_OnCheckedChanged, 0),
                LeftHip = Point(AppResources.PainPicker_UI_LeftHip, LeftHip_OnCheckedChanged, 1),
                RightHip = Point(AppResources.PainPicker_UI_RightHip, RightHip_OnCheckedChanged, 1),
                Legs = Point(AppResources.PainPicker_UI_Legs, Legs_OnCheckedChanged, 0),
                UpperLeg = Point(AppResources.PainPicker_UI_UpperLeg, UpperLeg_OnCheckedChanged, 1),
                UpperLegLeft = Point(AppResources.PainPicker_UI_LeftUpperLeg, UpperLegLeft_OnCheckedChanged, 2),
                UpperLegRight = Point(AppResources.PainPicker_UI_RightUpperLeg, UpperLegRight_OnCheckedChanged, 2),
                Knee = Point(AppResources.PainPicker_UI_Knee, Knee_OnCheckedChanged, 1),
                KneeLeft = Point(AppResources.PainPicker_UI_LeftKnee, KneeLeft_OnCheckedChanged, 2),
                KneeRight = Point(AppResources.PainPicker_UI_RightKnee, KneeRight_OnCheckedChanged, 2),
                LowerLeg = Point(AppResources.PainPicker_UI_LowerLeg, LowerLeg_OnCheckedChanged, 1),
                LowerLegLeft = Point(AppResources.PainPicker_UI_LeftLowerLeg, LowerLegLeft_OnCheckedChanged, 2),
                LowerLegRight = Point(AppResources.PainPicker_UI_RightLowerLeg, LowerLegRight_OnCheckedChanged, 2),
                Ankles = Point(AppResources.PainPicker_UI_Ankles, Ankles_OnCheckedChanged, 0),
                LeftAnkle = Point(AppResources.PainPicker_UI_LeftAnkle, LeftAnkle_OnCheckedChanged, 1),
                RightAnkle = Point(AppResources.PainPicker_UI_RightAnkle, RightAnkle_OnCheckedChanged, 1),
                Feet = Point(AppResources.PainPicker_UI_Feet, Feet_OnCheckedChanged, 0),
                LeftFoot = Point(AppResources.PainPicker_UI_LeftFoot, LeftFoot_OnCheckedChanged, 1),
                RightFoot = Point(AppResources.PainPicker_UI_RightFoot, RightFoot_OnCheckedChanged, 1),
                Other = Point(AppResources.PainPicker_UI_Other, Other_OnCheckedChanged, 0),
                SubmitButton
            })
                BranelinScrollView.ScrollableContent.Add(view);
            Content = BranelinScrollView;
        }
    }
}
