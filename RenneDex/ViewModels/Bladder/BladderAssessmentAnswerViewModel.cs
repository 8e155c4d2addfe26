/*
 * Wraps one assessment answer model for binding. It copies the answer's code, gender applicability
 * and text, loads an anatomy image when given a resource reference, and tracks a selected flag
 * that notifies one callback each time it turns on.
 */
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models.Bladder;
using RenneDex.Services;
using System;

namespace RenneDex.ViewModels.Bladder
{
    public class BladderAssessmentAnswerViewModel : BaseNotifyPropertyChanged
    {
        private bool _isSelected;
        /// <summary>
        /// Called with this answer when IsSelected turns true; the owning question view model uses
        /// it to clear its other answers.
        /// </summary>
        public Action<BladderAssessmentAnswerViewModel> BecameSelected;

        public string Code { get; }

        public GenderApplicability GenderApplicability { get; }

        public string AnswerText { get; }

        public string AnatomyImage { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The callback runs only when SetField reports a change and the new value is true,
                // so deselecting never invokes it.
                if (SetField(ref _isSelected, value) && value)
                    BecameSelected?.Invoke(this);
            }
        }
        public BladderAssessmentAnswerViewModel(BladderAssessmentAnswerModel model, string anatomyImageReference = null)
        {
            Code = model.Code;
            GenderApplicability = model.GenderApplicability;
            AnswerText = model.AnswerText;

            // A null or empty reference leaves AnatomyImage null and skips the SVG loader.
            if (!string.IsNullOrEmpty(anatomyImageReference))
            {
                AnatomyImage = SVGServices.LoadFromResource(anatomyImageReference);
            }
        }
    }
}
