/*
 * Attached to a control, turns each mouse-wheel event into one small vertical scroll step through
 * the control's UI Automation scroll pattern. The automation peer is found or created once when
 * attached and reused for every wheel event. Scrolling is skipped when the control has no scroll
 * pattern, cannot scroll vertically, or is already at the edge in the wheel's direction.
 */
using System;
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows;

namespace SLPhotos.Codes
{
    public class ListBoxScrollBehavior : Behavior<Control>
    {
        public static readonly DependencyProperty ScrollSegmentProperty =
                   DependencyProperty.Register("ScrollSegment", typeof(double), typeof(ListBoxScrollBehavior), null);
        public double ScrollSegment { get; set; }

        private AutomationPeer Peer { get; set; }

        protected override void OnAttached()
        {
            if (ScrollSegment <= 0)
            {
                ScrollSegment = 50;
            }
            // Reuses the peer the element already has and only creates one when none exists.
            Peer = FrameworkElementAutomationPeer.FromElement(AssociatedObject);
            if (Peer == null)
            {
                Peer = FrameworkElementAutomationPeer.CreatePeerForElement(AssociatedObject);
            }
            this.AssociatedObject.MouseWheel += AssociatedObject_MouseWheel;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.MouseWheel -= AssociatedObject_MouseWheel;
            base.OnDetaching();
        }

        private void AssociatedObject_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.AssociatedObject.Focus();
            // A positive delta (wheel away from the user) maps to SmallDecrement, scrolling up; a
            // negative delta maps to SmallIncrement, scrolling down.
            int sign = Math.Sign(e.Delta);
            ScrollAmount verticalScrollAmount = sign < 0 ? ScrollAmount.SmallIncrement : ScrollAmount.SmallDecrement;

            if (Peer != null)
            {
                IScrollProvider scroll = Peer.GetPattern(PatternInterface.Scroll) as IScrollProvider;

                if (scroll != null && scroll.VerticallyScrollable)
                {
                    // The percent runs 0 to 100; a wheel-up at 0 or a wheel-down at 100 does
                    // nothing, and a zero delta matches neither branch.
                    if ((sign > 0 && scroll.VerticalScrollPercent > 0.0) ||
                        (sign < 0 && scroll.VerticalScrollPercent < 100.0))
                    {
                        scroll.Scroll(ScrollAmount.NoAmount, verticalScrollAmount);
                    }
                }
            }
        }
    }
}
