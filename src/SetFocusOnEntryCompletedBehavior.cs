using System;
using Xamarin.Forms;

namespace Phoneword
{
    /// <summary>
    /// Moves the focus to TargetElement when the entry it is attached to completes.
    /// </summary>
    public class SetFocusOnEntryCompletedBehavior : Behavior<Entry>
    {
        public VisualElement TargetElement { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.Completed += Entry_Completed;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.Completed -= Entry_Completed;
            base.OnDetachingFrom(entry);
        }

        void Entry_Completed(object sender, EventArgs e)
        {
            TargetElement?.Focus();
        }
    }
}
