/*
 * Displays the signature from a ChargeCCViewModel DataContext by saving the System.Drawing image
 * as PNG into memory and decoding it as a WPF bitmap. The PropertyChanged subscription follows
 * DataContext swaps, and each SignatureImage notification triggers a redraw.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using EPaymentsBELSAZOClient.ViewModels;

namespace EPaymentsBELSAZOClient.Views
{
    public partial class TransactionResultUserControl : UserControl
    {
        public TransactionResultUserControl()
        {
            InitializeComponent();
            // The view model keeps the signature as a System.Drawing.Image, which an Image cannot
            // bind to, so it is converted here whenever it changes.
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old view model stops its notifications from redrawing this
            // control.
            if (e.OldValue is INotifyPropertyChanged oldViewModel)
            {
                oldViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
            if (e.NewValue is INotifyPropertyChanged newViewModel)
            {
                newViewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
            // Draws immediately, so a signature already present in the new context appears.
            ShowSignature();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The charge result arrives on a worker thread.
            if (e.PropertyName == "SignatureImage")
            {
                // Queues the redraw onto the UI thread that owns imgSignature.
                Dispatcher.BeginInvoke(new Action(ShowSignature));
            }
        }

        private void ShowSignature()
        {
            // A null or non-ChargeCCViewModel DataContext leaves signature null, which clears the
            // image.
            var signature = (DataContext as ChargeCCViewModel)?.SignatureImage;
            if (signature == null)
            {
                imgSignature.Source = null;
                return;
            }
            using (var stream = new MemoryStream())
            {
                signature.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes fully during EndInit, so the bitmap survives disposal of the
                // stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                imgSignature.Source = image;
            }
        }
    }
}
