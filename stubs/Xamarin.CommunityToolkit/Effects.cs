// Stand-in for Xamarin.CommunityToolkit.Effects.TouchEffect and its event args: an effect placed on a view that
// reports a touch. With no touch screen here, Tap() is the touch: the status goes Started, then Completed.
using System;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public enum TouchInteractionStatus
    {
        Started,
        Completed
    }

    public class TouchCompletedEventArgs : EventArgs
    {
        public TouchCompletedEventArgs(object parameter) => Parameter = parameter;

        public object Parameter { get; }
    }

    public class TouchInteractionStatusChangedEventArgs : EventArgs
    {
        public TouchInteractionStatusChangedEventArgs(TouchInteractionStatus status) => TouchInteractionStatus = status;

        public TouchInteractionStatus TouchInteractionStatus { get; }
    }

    public class TouchEffect : RoutingEffect
    {
        public TouchEffect()
            : base("Xamarin.CommunityToolkit.TouchEffect")
        {
        }

        public event EventHandler<TouchCompletedEventArgs> Completed;

        public event EventHandler<TouchInteractionStatusChangedEventArgs> InteractionStatusChanged;

        public void Tap()
        {
            var sender = (object)Element ?? this;
            InteractionStatusChanged?.Invoke(sender, new TouchInteractionStatusChangedEventArgs(TouchInteractionStatus.Started));
            InteractionStatusChanged?.Invoke(sender, new TouchInteractionStatusChangedEventArgs(TouchInteractionStatus.Completed));
            Completed?.Invoke(sender, new TouchCompletedEventArgs(null));
        }
    }
}
