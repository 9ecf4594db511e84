// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView: the camera preview that decodes QR codes.
// The camera is the Forms renderer stand-in, which hands frames to ProcessFrame; ZXing.Net decodes them.
using System;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(
            nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(
            nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        /// <summary>Raised on the thread that delivered the frame, once per frame in which a code was found.</summary>
        public event ScanResultDelegate OnScanResult;

        /// <summary>Whether the camera is running.</summary>
        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        /// <summary>Whether camera frames are decoded.</summary>
        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        /// <summary>
        /// Camera hook: one greyscale frame (width*height luminance bytes, row by row). While IsScanning
        /// and IsAnalyzing it is decoded as a QR code and OnScanResult raised with the result; a frame
        /// without a readable code, or one arriving while the scanner is off, changes nothing.
        /// </summary>
        public void ProcessFrame(byte[] luminance, int width, int height)
        {
            if (luminance == null) throw new ArgumentNullException(nameof(luminance));
            if (width <= 0 || height <= 0 || luminance.Length < width * height)
                throw new ArgumentException("The frame holds fewer than width*height bytes.", nameof(luminance));
            if (!IsScanning || !IsAnalyzing) return;

            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = true,
                Options = new DecodingOptions
                {
                    PossibleFormats = new[] { BarcodeFormat.QR_CODE },
                    TryHarder = true,
                },
            };
            Result result = reader.Decode(new PlanarYUVLuminanceSource(luminance, width, height, 0, 0, width, height, false));
            if (result != null) OnScanResult?.Invoke(result);
        }
    }
}
