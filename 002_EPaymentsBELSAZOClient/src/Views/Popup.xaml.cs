/*
 * Code-behind for a content control that exposes a Title dependency property, so the popup's
 * heading string can be set or bound like other WPF properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views
{
    public partial class Popup : ContentControl
    {
        public Popup()
        {
            InitializeComponent();
        }

        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Popup));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
