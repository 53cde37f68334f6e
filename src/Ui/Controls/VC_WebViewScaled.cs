/*
 * A WebView with the same pinch-zoom wiring as VC_WebView. The constructor adds a pinch gesture
 * recognizer that forwards updates to the container's OnPinchUpdated and sets this view as the
 * container's Content. IsPinchZoom passes straight through to the container's AllowPinchZoom flag.
 */
using Xamarin.Forms;
using LandeTec.GarneLorMods;

namespace LandeTec.Ui.Controls
{
    public class VC_WebViewScaled : WebView
    {
        public GarneLorMods.PinchToZoomContainer WebViewPinchContainer = new GarneLorMods.PinchToZoomContainer();
        public bool IsPinchZoom
        {
            get { return WebViewPinchContainer.AllowPinchZoom; }
            set { WebViewPinchContainer.AllowPinchZoom = value; }
        }

        public string name { get; set; }

        public VC_WebViewScaled()
        {
            _setupPinchZoom();
        }
        private void _setupPinchZoom()
        {
            PinchGestureRecognizer pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += WebViewPinchContainer.OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
            WebViewPinchContainer.Content = (View)this;
        }

    }
}
