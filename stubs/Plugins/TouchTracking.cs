// Stand-in for TouchTracking (touch event args of the TouchTracking effect library): the kinds of touch and the
// event args the app's handlers read.
using System;

namespace TouchTracking
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }

    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, bool isInContact)
        {
            Id = id;
            Type = type;
            IsInContact = isInContact;
        }

        public long Id { get; }

        public TouchActionType Type { get; }

        public bool IsInContact { get; }
    }
}
