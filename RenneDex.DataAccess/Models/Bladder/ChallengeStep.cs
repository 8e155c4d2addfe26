/*
 * Describes one step of an education course: the course it belongs to, its place by SortIndex, a
 * gender filter, its StepMode, a heading, warning text and localized body text parts.
 */
using System;
using System.Collections.Generic;
using RenneDex.DataAccess.Enums;

namespace RenneDex.DataAccess.Models.Bladder;

public class ChallengeStep
{
    public Guid Id { get; set; }

    public Guid EducationCourseId { get; set; }

    public string Code { get; set; }

    public int SortIndex { get; set; }

    public GenderApplicability GenderApplicability { get; set; }

    public StepMode StepMode { get; set; }

    public string Heading { get; set; }

    public string WarningText { get; set; }

    /// <summary>
    /// Starts as an empty array, so the body can be enumerated when no text parts were given. A
    /// null assigned later replaces it.
    /// </summary>
    public IReadOnlyList<LocalizedTextComponent> BodyTextComponents { get; set; } = Array.Empty<LocalizedTextComponent>();
}
