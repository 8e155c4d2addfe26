/*
 * A body-map pain picker page that keeps three things in step with a tree of checkboxes: the
 * submit button's enabled state, a PainFeedback object with one flag per box, and PainPointList, a
 * map from localized area labels to booleans. When a box changes, its handler first unchecks that
 * box's children if it is a parent. It then calls EnableDisableButton to recopy every box into
 * _painFeedback, and finally writes its own entry into PainPointList, plus its parent's entry if
 * it is a child. OnAppearing sizes all box labels from the app's BodyCopy style and runs the same
 * sync once, so the button and feedback match the boxes on display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenneDex.Controls;
using RenneDex.Models.BranelinAPI;
using RenneDex.Strings;
using RenneDex.ViewModels.SessionFeedback;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.BodyPain
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PainPickerView
    {
        /// <summary>
        /// Keyed by AppResources strings, so keys follow the current language. An entry exists only
        /// after a handler has written it, and the indexer assignments below add or overwrite it.
        /// </summary>
        public readonly Dictionary<string, bool> PainPointList;
        private PainPickerViewModel _viewModel;
        /// <summary>
        /// Rewritten in full by EnableDisableButton on each change; each view makes its own
        /// instance in the constructor.
        /// </summary>
        public PainFeedback _painFeedback { get; set; }

        public PainPickerView(PainPickerViewModel vm)
        {
            PainPointList = new Dictionary<string, bool>();

            InitializeComponent();
            // The same view model instance is kept in _viewModel and used as the binding context
            // for the XAML bindings.
            BindingContext = _viewModel = vm;

            // EnableDisableButton writes into this without a null check, so it must exist before
            // that method first runs.
            _painFeedback = new PainFeedback();
        }

        protected override void OnAppearing()
        {
            // If BodyCopy is absent or has no FontSize setter, the labels keep their own sizes and
            // only the button sync below runs. The resource is cast to Style and the setter value
            // is unboxed as double, so a BodyCopy entry of another type, or a non-double font
            // size, throws here.
            if (Application.Current.Resources.TryGetValue("BodyCopy", out var resource))
            {
                var fontSize = ((Style)resource).Setters.FirstOrDefault(x => x.Property == Label.FontSizeProperty);
                if (fontSize != null)
                {
                    // One size is applied to every box, parent or child alike.
                    Back.LabelFontSize = (double)fontSize.Value;
                    UpperBack.LabelFontSize = (double)fontSize.Value;
                    LowerBack.LabelFontSize = (double)fontSize.Value;

                    Hips.LabelFontSize = (double)fontSize.Value;
                    LeftHip.LabelFontSize = (double)fontSize.Value;
                    RightHip.LabelFontSize = (double)fontSize.Value;

                    Legs.LabelFontSize = (double)fontSize.Value;
                    UpperLeg.LabelFontSize = (double)fontSize.Value;
                    UpperLegLeft.LabelFontSize = (double)fontSize.Value;
                    UpperLegRight.LabelFontSize = (double)fontSize.Value;
                    Knee.LabelFontSize = (double)fontSize.Value;
                    KneeLeft.LabelFontSize = (double)fontSize.Value;
                    KneeRight.LabelFontSize = (double)fontSize.Value;
                    LowerLeg.LabelFontSize = (double)fontSize.Value;
                    LowerLegLeft.LabelFontSize = (double)fontSize.Value;
                    LowerLegRight.LabelFontSize = (double)fontSize.Value;

                    Ankles.LabelFontSize = (double)fontSize.Value;
                    LeftAnkle.LabelFontSize = (double)fontSize.Value;
                    RightAnkle.LabelFontSize = (double)fontSize.Value;

                    Feet.LabelFontSize = (double)fontSize.Value;
                    LeftFoot.LabelFontSize = (double)fontSize.Value;
                    RightFoot.LabelFontSize = (double)fontSize.Value;

                    Other.LabelFontSize = (double)fontSize.Value;
                }
            }

            // This runs on every appearance, so returning to the page recomputes the button and
            // feedback from the boxes as they now stand.
            EnableDisableButton();

            base.OnAppearing();
        }

        /// <summary>
        /// Besides the button, this rebuilds every PainFeedback flag, calls Validate and refreshes
        /// the scroll view, which is why each handler calls it after changing any box.
        /// </summary>
        private void EnableDisableButton()
        {
            // Only the six top-level boxes decide the button: a checked child whose parent is
            // unchecked, such as LeftHip alone, leaves it disabled. A null IsChecked is not equal
            // to false, so an indeterminate top box counts as selected and enables the button.
            if (Back.IsChecked == false && Hips.IsChecked == false && Legs.IsChecked == false && Ankles.IsChecked == false && Feet.IsChecked == false && Other.IsChecked == false)
            {
                SubmitButton.IsEnabled = false;
            }
            else
            {
                SubmitButton.IsEnabled = true;
            }

            /*Back*/
            _painFeedback.PainBack = Back.IsChecked ?? false;
            // IsChecked is nullable; the ?? false stores an indeterminate box as no pain.
            _painFeedback.PainBackLower = LowerBack.IsChecked ?? false;
            _painFeedback.PainBackUpper = UpperBack.IsChecked ?? false;
            /*Hips*/
            _painFeedback.PainHip = Hips.IsChecked ?? false;
            _painFeedback.PainHipLeft = LeftHip.IsChecked ?? false;
            _painFeedback.PainHipRight = RightHip.IsChecked ?? false;
            /*Legs*/
            _painFeedback.PainLeg = Legs.IsChecked ?? false;
            /*Upper Leg*/
            _painFeedback.PainLegUpper = UpperLeg.IsChecked ?? false;
            _painFeedback.PainLegUpperLeft = UpperLegLeft.IsChecked ?? false;
            _painFeedback.PainLegUpperRight = UpperLegRight.IsChecked ?? false;
            /*Knee*/
            _painFeedback.PainKnee = Knee.IsChecked ?? false;
            _painFeedback.PainKneeLeft = KneeLeft.IsChecked ?? false;
            _painFeedback.PainKneeRight = KneeRight.IsChecked ?? false;
            /*Lower Leg*/
            _painFeedback.PainLegLower = LowerLeg.IsChecked ?? false;
            _painFeedback.PainLegLowerLeft = LowerLegLeft.IsChecked ?? false;
            _painFeedback.PainLegLowerRight = LowerLegRight.IsChecked ?? false;
            /*Ankles*/
            _painFeedback.PainAnkle = Ankles.IsChecked ?? false;
            _painFeedback.PainAnkleLeft = LeftAnkle.IsChecked ?? false;
            _painFeedback.PainAnkleRight = RightAnkle.IsChecked ?? false;
            /*Feet*/
            _painFeedback.PainFoot = Feet.IsChecked ?? false;
            _painFeedback.PainFootLeft = LeftFoot.IsChecked ?? false;
            _painFeedback.PainFootRight = RightFoot.IsChecked ?? false;
            /*Other*/
            _painFeedback.PainOther = Other.IsChecked ?? false;

            // Validate is called only after every flag is copied, so it sees the complete set from
            // this change.
            _painFeedback.Validate();
            // The scroll view is refreshed last, once the button state and flags are already set.
            BranelinScrollView.ForceUpdate();
        }

        #region Body Back
        /// <summary>
        /// Toggling a parent clears both of its children first; the parent's own entry then follows
        /// its new state.
        /// </summary>
        private void Back_OnCheckedChanged(object sender, EventArgs e)
        {
            UpperBack.IsChecked = false;
            LowerBack.IsChecked = false;

            EnableDisableButton();

            PainPointList[AppResources.PainPicker_UI_Back] = Back.IsChecked ?? false;
        }

        private void UpperBack_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_UpperBack] = (UpperBack.IsChecked ?? false);
            // The parent's entry is true only when both siblings are exactly false. Example:
            // UpperBack checked and LowerBack unchecked gives Back false; unchecking UpperBack
            // again gives true. A null sibling makes the comparison false, so the entry is false.
            PainPointList[AppResources.PainPicker_UI_Back] = (UpperBack.IsChecked == false && LowerBack.IsChecked == false);
        }

        private void LowerBack_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_LowerBack] = (LowerBack.IsChecked ?? false);
            // Uses the same rule as UpperBack and reads both siblings fresh, so either handler
            // produces the same Back value.
            PainPointList[AppResources.PainPicker_UI_Back] = (UpperBack.IsChecked == false && LowerBack.IsChecked == false);
        }
        #endregion

        #region Hips
        private void Hips_OnCheckedChanged(object sender, EventArgs e)
        {
            // Like Back, both sides are cleared before the sync.
            LeftHip.IsChecked = false;
            RightHip.IsChecked = false;

            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_Hips] = Hips.IsChecked ?? false;
        }

        private void LeftHip_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_LeftHip] = (LeftHip.IsChecked ?? false);
            // Uses the same sibling rule as the back group.
            PainPointList[AppResources.PainPicker_UI_Hips] = (LeftHip.IsChecked == false && RightHip.IsChecked == false);
        }

        private void RightHip_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_RightHip] = (RightHip.IsChecked ?? false);
            PainPointList[AppResources.PainPicker_UI_Hips] = (LeftHip.IsChecked == false && RightHip.IsChecked == false);
        }
        #endregion

        #region Legs
        private void Legs_OnCheckedChanged(object sender, EventArgs e)
        {
            // Only UpperLeg, Knee and LowerLeg are cleared here; the left and right boxes under
            // them are not touched by this handler.
            UpperLeg.IsChecked = false;
            Knee.IsChecked = false;
            LowerLeg.IsChecked = false;

            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_Legs] = Legs.IsChecked ?? false;
        }

        #region UpperLeg
        private void UpperLeg_OnCheckedChanged(object sender, EventArgs e)
        {
            // This is a middle-level parent: it clears its sides and, unlike the top-level
            // handlers, also writes the Legs entry.
            UpperLegLeft.IsChecked = false;
            UpperLegRight.IsChecked = false;

            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_UpperLeg] = (UpperLeg.IsChecked ?? false);
            // The Legs entry is true when UpperLeg is exactly false, so checking UpperLeg sets it
            // to false.
            PainPointList[AppResources.PainPicker_UI_Legs] = (UpperLeg.IsChecked == false);
        }

        private void UpperLegLeft_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_LeftUpperLeg] = (UpperLegLeft.IsChecked ?? false);
            // Two levels are updated: UpperLeg from both sides, then Legs from the UpperLeg box,
            // whose state this handler does not change.
            PainPointList[AppResources.PainPicker_UI_UpperLeg] = (UpperLegLeft.IsChecked == false && UpperLegRight.IsChecked == false);
            PainPointList[AppResources.PainPicker_UI_Legs] = (UpperLeg.IsChecked == false);
        }

        private void UpperLegRight_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_RightUpperLeg] = (UpperLegRight.IsChecked ?? false);
            PainPointList[AppResources.PainPicker_UI_UpperLeg] = (UpperLegLeft.IsChecked == false && UpperLegRight.IsChecked == false);
            PainPointList[AppResources.PainPicker_UI_Legs] = (UpperLeg.IsChecked == false);
        }
        #endregion UpperLeg

        #region Knee
        /// <summary>
        /// Knee writes its sides and its own entry, but unlike UpperLeg and LowerLeg it does not
        /// write the Legs entry.
        /// </summary>
        private void Knee_OnCheckedChanged(object sender, EventArgs e)
        {
            KneeLeft.IsChecked = false;
            KneeRight.IsChecked = false;

            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_Knee] = Knee.IsChecked ?? false;
        }

        private void KneeLeft_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_LeftKnee] = (KneeLeft.IsChecked ?? false);
            // Same sibling rule: the Knee entry is true only when neither side is checked.
            PainPointList[AppResources.PainPicker_UI_Knee] = (KneeLeft.IsChecked == false && KneeRight.IsChecked == false);
        }

        private void KneeRight_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_RightKnee] = KneeRight.IsChecked ?? false;
            PainPointList[AppResources.PainPicker_UI_Knee] = (KneeLeft.IsChecked == false && KneeRight.IsChecked == false);
        }
        #endregion Knee

        #region LowerLeg
        private void LowerLeg_OnCheckedChanged(object sender, EventArgs e)
        {
            LowerLegLeft.IsChecked = false;
            LowerLegRight.IsChecked = false;

            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_LowerLeg] = (LowerLeg.IsChecked ?? false);
            // Mirrors UpperLeg: the Legs entry is true when LowerLeg is exactly false, so
            // whichever of these two handlers ran last decides it.
            PainPointList[AppResources.PainPicker_UI_Legs] = (LowerLeg.IsChecked == false);
        }

        private void LowerLegLeft_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_LeftLowerLeg] = (LowerLegLeft.IsChecked ?? false);
            // Same pattern as UpperLegLeft, applied to the lower leg and then to Legs.
            PainPointList[AppResources.PainPicker_UI_LowerLeg] = (LowerLegLeft.IsChecked == false && LowerLegRight.IsChecked == false);
            PainPointList[AppResources.PainPicker_UI_Legs] = (LowerLeg.IsChecked == false);
        }
        #endregion LowerLeg
        #endregion
    }
}
