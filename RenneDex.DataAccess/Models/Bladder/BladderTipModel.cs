/*
 * Carries one bladder tip: its id, code, title and brief text, with SortIndex giving its place
 * among the tips.
 */
using System;

namespace RenneDex.DataAccess.Models.Bladder;

public class BladderTipModel
{
    public Guid Id { get; set; }

    public string Code { get; set; }

    public int SortIndex { get; set; }

    public string Title { get; set; }

    public string BriefText { get; set; }
}
