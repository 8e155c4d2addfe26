/*
 * A tip with a code, sort order, title, short text and a list of styled components for its
 * detailed text.
 */
using System;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    public class Tip
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public int SortIndex { get; set; }

        public string Title { get; set; }
        public string BriefText { get; set; }
        public IReadOnlyList<LocalizedTextComponent> DetailedTextComponents { get; set; }
    }
}
