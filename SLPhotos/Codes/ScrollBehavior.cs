/*
 * Scrolls a ScrollViewer by ScrollSegment pixels per mouse-wheel event: vertically by default, or
 * horizontally when Shift is the only modifier held. The new offset is clamped between 0 and the
 * scrollable width or height before it is applied. ScrollSegment falls back to 50 when it is zero
 * or negative at attach time.
 */
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows;

namespace SLPhotos.Codes
{
    public class ScrollBehavior : Behavior<ScrollViewer>
    {
        public static readonly DependencyProperty ScrollSegmentProperty =
                   DependencyProperty.Register("ScrollSegment", typeof(double), typeof(ScrollBehavior), null);
        public double ScrollSegment { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseWheel += AssociatedObject_MouseWheel;
            if (ScrollSegment <= 0)
            {
                ScrollSegment = 50;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseWheel -= AssociatedObject_MouseWheel;
        }

        private void AssociatedObject_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The sender is the AssociatedObject, because the handler is only hooked there.
            var scroller = (sender as ScrollViewer);
            var offset = this.ScrollSegment;
            // Exact equality means Shift combined with Ctrl or Alt falls through to vertical
            // scrolling.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // A positive delta means the wheel rolled up, so the step is negated to move
                // toward the start.
                if (e.Delta > 0)
                {
                    offset = -offset;
                }
                offset = scroller.HorizontalOffset + offset;
                if (offset < 0)
                {
                    offset = 0;
                }
                else if (offset > scroller.ScrollableWidth)
                {
                    offset = scroller.ScrollableWidth;
                }
                scroller.ScrollToHorizontalOffset(offset);
            }
            else
            {
                if (e.Delta > 0)
                {
                    offset = -offset;
                }

                // Example: VerticalOffset 20 with a wheel-up gives 20 - 50 = -30, clamped to 0;
                // offset 380 with a wheel-down and ScrollableHeight 400 gives 430, clamped to 400.
                offset = scroller.VerticalOffset + offset;
                if (offset < 0)
                {
                    offset = 0;
                }
                else if (offset > scroller.ScrollableHeight)
                {
                    offset = scroller.ScrollableHeight;
                }
                scroller.ScrollToVerticalOffset(offset);
            }
        }
    }
}
