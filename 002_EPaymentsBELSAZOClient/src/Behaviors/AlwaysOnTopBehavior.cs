/*
 * Keeps a WPF window on top: once the behavior is attached, every time the window loses activation
 * its Topmost flag is set back to true.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;

namespace EPaymentsBELSAZOClient.Behaviors
{
    public class AlwaysOnTopBehavior : Behavior<Window>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Deactivated += AssociatedObject_Deactivated;
        }
        private void AssociatedObject_Deactivated(object sender, EventArgs e)
        {
            ((Window)sender).Topmost = true;
        }
    }
}
