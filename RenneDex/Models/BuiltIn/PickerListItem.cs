/*
 * Equality runs through the typed Equals, which the object override and the == and != operators
 * all call, so the three always agree. Ordering runs through CompareTo, which the four relational
 * operators call. CompareTo ranks only on the "4qt" code prefix, so two entries rank equal
 * whenever both or neither carry it, and their relative order is left to the sort.
 */
using System;

namespace RenneDex.Models.BuiltIn
{

    public struct PickerListItem : IEquatable<PickerListItem>, IComparable
    {
        public string Type { get; set; }
        public string DualTaskCode { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }

        public override bool Equals(object obj)
        {
            // The exact type check accepts only a boxed PickerListItem; null or any other type
            // returns false.
            if(obj != null && obj.GetType() == typeof(PickerListItem))
            {
                PickerListItem item = (PickerListItem)obj;
                return Equals(item);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Only Type is hashed, which stays consistent because equal entries always share a
            // Type; a null Type hashes to 0.
            return Type?.GetHashCode() ?? 0;
        }

        public static bool operator ==(PickerListItem left, PickerListItem right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PickerListItem left, PickerListItem right)
        {
            return !(left == right);
        }

        public bool Equals(PickerListItem other)
        {
            // String == compares ordinally and is case-sensitive, and Image is ignored.
            return Type == other.Type && DualTaskCode == other.DualTaskCode && Name == other.Name;
        }

        public int CompareTo(object obj)
        {
            // obj must be a PickerListItem and both DualTaskCode values non-null, or the cast or
            // StartsWith throws.
            PickerListItem other = (PickerListItem)obj;

            // The prefix check ignores case, so "4QT1" against "abc" returns -1 and the reverse
            // returns 1.
            if (this.DualTaskCode.StartsWith("4qt", StringComparison.InvariantCultureIgnoreCase) && other.DualTaskCode.StartsWith("4qt", StringComparison.InvariantCultureIgnoreCase))
            {
                return 0;
            }
            else if (this.DualTaskCode.StartsWith("4qt", StringComparison.InvariantCultureIgnoreCase))
            {
                return -1;
            }
            else if (other.DualTaskCode.StartsWith("4qt", StringComparison.InvariantCultureIgnoreCase))
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// With this ordering, left &lt; right holds only when left has the prefix and right does
        /// not.
        /// </summary>
        public static bool operator <(PickerListItem left, PickerListItem right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator <=(PickerListItem left, PickerListItem right)
        {
            return left.CompareTo(right) <= 0;
        }

        public static bool operator >(PickerListItem left, PickerListItem right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator >=(PickerListItem left, PickerListItem right)
        {
            return left.CompareTo(right) >= 0;
        }
    }

}
