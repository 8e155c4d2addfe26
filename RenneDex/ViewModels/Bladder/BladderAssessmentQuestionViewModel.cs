/*
 * Builds the bindable form of one bladder assessment question, either from explicit values or from
 * a question model whose answers are wrapped in answer view models. The model constructor gives
 * one question code the anatomy mode and attaches pelvic floor images to two answer codes. It
 * subscribes to each answer's selection callback, so selecting one answer deselects the others and
 * marks the question answered.
 */
using System.Collections.Generic;
using System.Linq;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models.Bladder;
using RenneDex.Services;

namespace RenneDex.ViewModels.Bladder
{
    public class BladderAssessmentQuestionViewModel : BaseNotifyPropertyChanged
    {
        private bool _wasAnswered;
        private bool? _recordedBooleanAnswer;

        public BladderQuestionType BladderQuestionMode { get; set; }

        public SurveyQuestionType? Mode { get; }

        public string Code { get; }

        public GenderApplicability GenderApplicability { get; }

        public string QuestionText { get; }

        public IReadOnlyList<BladderAssessmentAnswerViewModel> BladderAssessmentAnswers { get; }

        public bool WasAnswered
        {
            get => _wasAnswered;
            set => SetField(ref _wasAnswered, value);
        }
        
        public bool? RecordedBooleanAnswer
        {
            get => _recordedBooleanAnswer;
            set => SetField(ref _recordedBooleanAnswer, value);
        }

        /// <summary>
        /// BladderAssessmentAnswers and Code stay null for questions built this way, since only the
        /// model constructor fills them.
        /// </summary>
        public BladderAssessmentQuestionViewModel(
            BladderQuestionType bladderQuestionMode,
            SurveyQuestionType? mode,
            string questionText,
            GenderApplicability genderApplicability = GenderApplicability.Any)
        {
            BladderQuestionMode = bladderQuestionMode;
            Mode = mode;
            QuestionText = questionText;
            GenderApplicability = genderApplicability;
        }
        
        public BladderAssessmentQuestionViewModel(BladderAssessmentQuestionModel model)
        {
            // Only the anatomical preference code gets Anatomy mode; every other code, including
            // null, becomes a Survey question.
            if (model.Code == "Initial.AnatomicalPreference")
                BladderQuestionMode = BladderQuestionType.Anatomy;
            else
                BladderQuestionMode = BladderQuestionType.Survey;
            
            Mode = model.Mode;
            Code = model.Code;
            GenderApplicability = model.GenderApplicability;
            QuestionText = model.QuestionText;

            // ToArray creates the answer instances once, so the same objects are exposed to the
            // view and subscribed in the loop below.
            BladderAssessmentAnswers = model.BladderAssessmentAnswers
                .Select(a =>
                {
                    // The female and male answers get their image resource, and every other answer
                    // is built without one.
                    if (a.Code == "Initial.Female")
                        return new BladderAssessmentAnswerViewModel(a, "RenneDex.Graphics.pelvic_floor_female_clean.svg");
                    else if (a.Code == "Initial.Male")
                        return new BladderAssessmentAnswerViewModel(a, "RenneDex.Graphics.pelvic_floor_male_clean.svg");
                    
                    return new BladderAssessmentAnswerViewModel(a);
                })
                .ToArray();

            // Each answer reports its own selection here, which lets one handler enforce single
            // selection across the whole list.
            foreach (var bladderAssessmentAnswer in BladderAssessmentAnswers)
                bladderAssessmentAnswer.BecameSelected += BecameSelected;
        }

        /// <summary>
        /// Setting the other answers to false raises no further callback, because answers only
        /// invoke it on true, so this does not recurse.
        /// </summary>
        private void BecameSelected(BladderAssessmentAnswerViewModel selectedAnswer)
        {
            // ensure only one answer appears selected at a time
            foreach (var answer in BladderAssessmentAnswers)
                if (answer != selectedAnswer)
                    answer.IsSelected = false;

            // This handler only ever sets WasAnswered to true; clearing other answers never resets
            // it.
            WasAnswered = true;
        }
    }
}
