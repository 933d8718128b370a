/*
 * Provides an attached CornerRadius property that adds a RoundCornersEffect to a View when the
 * radius becomes positive and removes it when the radius returns to 0. The routing name
 * "Phoneword.RoundCornersEffect" resolves to a platform effect exported under that group and name.
 */
using System.Linq;

using Xamarin.Forms;

namespace Phoneword.Effects
{
    public class RoundCornersEffect : RoutingEffect
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(RoundCornersEffect), 0, propertyChanged: OnCornerRadiusChanged);

        public RoundCornersEffect() : base("Phoneword.RoundCornersEffect")
        { }

        public static int GetCornerRadius(BindableObject view)
        {
            return (int)view.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(BindableObject view, int value)
        {
            view.SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// A negative radius matches neither branch, so the view keeps whatever effect it already
        /// had. The existing-effect check keeps a view to at most one instance of the effect.
        /// </summary>
        static void OnCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as View;

            if (view == null)
            {
                return;
            }

            var cornerRadius = (int)newValue;

            var effect = view.Effects.OfType<RoundCornersEffect>().FirstOrDefault();

            if (cornerRadius > 0 && effect == null)
            {
                view.Effects.Add(new RoundCornersEffect());
            }

            if (cornerRadius == 0 && effect != null)
            {
                view.Effects.Remove(effect);
            }
        }
    }

}
