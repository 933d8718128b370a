// Stands in for the TouchTracking.Forms package (TouchEffect, TouchActionEventArgs,
// TouchActionType, TouchTrackingPoint): a platform's touch handler reports touches through
// OnTouchAction, which raises TouchAction.
using System;
using Xamarin.Forms;

namespace TouchTracking.Forms
{
    public class TouchEffect : RoutingEffect
    {
        public TouchEffect() : base("TouchTracking.TouchEffect")
        {
        }

        public event TouchActionEventHandler TouchAction;

        /// <summary>
        /// True keeps reporting a touch to this element after it leaves the element's bounds.
        /// </summary>
        public bool Capture { get; set; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}

namespace TouchTracking
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }

    public struct TouchTrackingPoint
    {
        public TouchTrackingPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }
    }

    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, TouchTrackingPoint location)
        {
            Id = id;
            Type = type;
            Location = location;
        }

        public long Id { get; }

        public TouchActionType Type { get; }

        public TouchTrackingPoint Location { get; }
    }
}
