/*
 * Keeps a pain-point dictionary in step with the checkboxes for the right lower leg, ankles, feet
 * and other areas, then submits. Each checkbox handler first calls EnableDisableButton, then
 * writes the box state into PainPointList under a localized key. A whole-area entry is true only
 * while both of its side boxes are unchecked, so picking a side drops the whole-area entry. Submit
 * hands _painFeedback to the view model's SubmitCommand.
 */
using System;
using System.Collections.Generic;
using RenneDex.Models.BranelinAPI;
using RenneDex.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace RenneDex.Views.BodyPain
{
    public partial class PainPickerView : ContentPage
    {
        private void LowerLegRight_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_RightLowerLeg] =
                LowerLegRight.IsChecked.GetValueOrDefault();
            // (!x).GetValueOrDefault() is true only for an explicit false, so a null IsChecked on
            // either side leaves the whole lower-leg entry false.
            PainPointList[AppResources.PainPicker_UI_LowerLeg] =
                (!LowerLegLeft.IsChecked).GetValueOrDefault() && (!LowerLegRight.IsChecked).GetValueOrDefault();
            // Inverse of the LowerLeg box, where a null state gives false.
            PainPointList[AppResources.PainPicker_UI_Legs] = (!LowerLeg.IsChecked).GetValueOrDefault();
        }

        private void Ankles_OnCheckedChanged(object sender, EventArgs e)
        {
            // doing this triggers left ankle and right ankle value change to false so that it is untracked
            LeftAnkle.IsChecked = false;
            RightAnkle.IsChecked = false;
            EnableDisableButton();
            // Must come after clearing the sides: their handlers set the Ankles entry to true
            // (both unchecked), and this line overwrites it with the Ankles box, so unchecking
            // Ankles ends with the entry false.
            PainPointList[AppResources.PainPicker_UI_Ankles] = Ankles.IsChecked.GetValueOrDefault();
        }

        private void LeftAnkle_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_LeftAnkle] = LeftAnkle.IsChecked.GetValueOrDefault();
            // Example: left checked and right unchecked gives false && true = false, so the
            // whole-ankles entry drops out.
            PainPointList[AppResources.PainPicker_UI_Ankles] =
                (!LeftAnkle.IsChecked).GetValueOrDefault() && (!RightAnkle.IsChecked).GetValueOrDefault();
        }

        private void RightAnkle_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_RightAnkle] = RightAnkle.IsChecked.GetValueOrDefault();
            PainPointList[AppResources.PainPicker_UI_Ankles] =
                (!LeftAnkle.IsChecked).GetValueOrDefault() && (!RightAnkle.IsChecked).GetValueOrDefault();
        }


        private void Feet_OnCheckedChanged(object sender, EventArgs e)
        {
            // doing this triggers left foot and right foot value change to false so that it is untracked
            LeftFoot.IsChecked = false;
            RightFoot.IsChecked = false;
            EnableDisableButton();
            // Same order as for Ankles: this overwrites the Feet value that the side handlers
            // wrote while both feet were being cleared.
            PainPointList[AppResources.PainPicker_UI_Feet] = Feet.IsChecked.GetValueOrDefault();
        }

        private void LeftFoot_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_LeftFoot] = LeftFoot.IsChecked.GetValueOrDefault();
            PainPointList[AppResources.PainPicker_UI_Feet] =
                (!LeftFoot.IsChecked).GetValueOrDefault() && (!RightFoot.IsChecked).GetValueOrDefault();
        }

        private void RightFoot_OnCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_RightFoot] = RightFoot.IsChecked.GetValueOrDefault();
            PainPointList[AppResources.PainPicker_UI_Feet] =
                (!LeftFoot.IsChecked).GetValueOrDefault() && (!RightFoot.IsChecked).GetValueOrDefault();
        }


        private void Other_OnCheckedChanged(object sender, EventArgs e)
        {

            EnableDisableButton();
            PainPointList[AppResources.PainPicker_UI_Other] = Other.IsChecked.GetValueOrDefault();
        }

        private void SubmitButton_OnClicked(object sender, EventArgs e)
        {
            // The command gets _painFeedback, and this handler does no checks of its own before
            // running it.
            _viewModel.SubmitCommand.Execute(_painFeedback);
        }
    }
}
