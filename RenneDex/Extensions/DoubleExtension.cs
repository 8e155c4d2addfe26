/*
 * Compares two doubles within a tolerance relative to left; for example, left 100 with margin 0.05
 * allows 5.
 */
using System;

namespace RenneDex.Extensions
{
    public static class DoubleExtension
    {
        public static bool EqualWithinMargin(this double left, double right, double margin)
        {
            var marginValue = Math.Abs(left * margin);
            return Math.Abs(left - right) <= marginValue;
        }
    }
}
