// Stand-in for ZXing.Net.Mobile's scanner: Scan opens the stand-in device's camera screen with
// the custom overlay, lets the options choose among the camera's resolutions, and completes with
// the code held in front of the camera, or null when the person goes back (see Phone.cs).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using AndroidStandIn;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
        public bool? TryHarder { get; set; }
        public bool UseNativeScanning { get; set; }
        public bool? AutoRotate { get; set; }
        public bool? TryInverted { get; set; }
        public bool? UseFrontCameraIfAvailable { get; set; }
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }

    public class MobileBarcodeScanner
    {
        private static Application s_application;
        private TaskCompletionSource<Result> m_scan;
        private int m_focusCount;

        public static void Initialize(Application app)
        {
            s_application = app;
        }

        public bool UseCustomOverlay { get; set; }
        public View CustomOverlay { get; set; }
        public bool IsTorchOn { get; private set; }

        /// <summary>
        /// The resolution the open camera runs at.
        /// </summary>
        public CameraResolution Resolution { get; private set; }

        public int FocusCount
        {
            get { return m_focusCount; }
        }

        public void Torch(bool on)
        {
            if (m_scan != null && IsTorchOn != on)
            {
                IsTorchOn = on;
                Phone.Record("torch: " + (on ? "on" : "off"));
            }
        }

        public void AutoFocus()
        {
            if (m_scan != null)
            {
                Interlocked.Increment(ref m_focusCount);
            }
        }

        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            if (s_application == null)
            {
                throw new InvalidOperationException("MobileBarcodeScanner.Initialize was not called.");
            }
            // The camera's resolutions are a fixed list of three here, where ZXing.Net.Mobile
            // passes the selector the preview sizes the device's camera supports; with no selector
            // the first, 640x480, is used.
            var camera = new List<CameraResolution>
            {
                new CameraResolution { Width = 640, Height = 480 },
                new CameraResolution { Width = 1280, Height = 720 },
                new CameraResolution { Width = 1920, Height = 1080 }
            };
            Resolution = options.CameraResolutionSelector?.Invoke(camera) ?? camera[0];
            m_focusCount = 0;
            m_scan = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            Phone.Scanner = this;
            return m_scan.Task;
        }

        internal void Read(string code)
        {
            // Every code read is reported as QR_CODE here, whatever PossibleFormats allows, while
            // the real scanner reports the format it decoded.
            Close(new Result(code, null, null, BarcodeFormat.QR_CODE));
        }

        internal void Cancel()
        {
            Close(null);
        }

        private void Close(Result result)
        {
            var scan = m_scan;
            Torch(false);
            m_scan = null;
            Phone.Scanner = null;
            scan.SetResult(result);
        }
    }
}
