/*
 * Shapes a bladder assessment: a coded, versioned assessment holds its questions in order, and
 * each question holds its answers. Questions and answers each carry a GenderApplicability, whose
 * default, All, covers everyone. Mode is the question's SurveyQuestionType.
 */
using System;
using System.Collections.Generic;
using RenneDex.DataAccess.Enums;

namespace RenneDex.DataAccess.Models.Bladder;

public class BladderAssessmentAnswerModel
{
    public string Code { get; set; }
    public GenderApplicability GenderApplicability { get; set; }
    public string AnswerText { get; set; }
}

public class BladderAssessmentModel
{
    public string Code { get; set; }

    public int Version { get; set; }

    public IReadOnlyList<BladderAssessmentQuestionModel> BladderAssessmentQuestions { get; set; }
}

public class BladderAssessmentQuestionModel
{
    public SurveyQuestionType Mode { get; set; }
    public string Code { get; set; }
    public GenderApplicability GenderApplicability { get; set; }
    public string QuestionText { get; set; }
    /// <summary>
    /// Neither list has an initializer, so each is null until it is set or read from data.
    /// </summary>
    public IReadOnlyList<BladderAssessmentAnswerModel> BladderAssessmentAnswers { get; set; }

}
