// Stand-in for ZXing.Net.Maui: the camera barcode reader view; the host shows the camera a barcode value and the view raises BarcodesDetected.
using Microsoft.Maui.Controls;
using ZXing.Net.Maui;

namespace ZXing
{
    internal static class NamespaceMarker { }
}

namespace ZXing.Net.Maui
{
    public class BarcodeResult
    {
        public BarcodeResult(string value) => Value = value;

        public string Value { get; }
    }

    public class BarcodeDetectionEventArgs(BarcodeResult[] results) : EventArgs
    {
        public BarcodeResult[] Results { get; } = results;
    }

    public class BarcodeReaderOptions
    {
        public bool Multiple { get; set; }
    }
}

namespace ZXing.Net.Maui.Controls
{
    public class CameraBarcodeReaderView : View
    {
        public static readonly BindableProperty IsDetectingProperty =
            BindableProperty.Create(nameof(IsDetecting), typeof(bool), typeof(CameraBarcodeReaderView), true);

        private static WeakReference<CameraBarcodeReaderView> _latest = new(null);

        public CameraBarcodeReaderView() => _latest = new(this);

        public BarcodeReaderOptions Options { get; set; } = new();

        public bool IsDetecting
        {
            get => (bool)GetValue(IsDetectingProperty);
            set => SetValue(IsDetectingProperty, value);
        }

        public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

        // Host: hold a barcode with this value in front of the camera; a reader that is detecting reports it.
        public bool ShowBarcode(string value)
        {
            if (!IsDetecting) return false;
            BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs([new BarcodeResult(value)]));
            return true;
        }

        // Host: hold a barcode in front of the phone's camera, which the most recently opened reader view is using.
        public static bool ShowToCamera(string value) => _latest.TryGetTarget(out var view) && view.ShowBarcode(value);
    }
}
