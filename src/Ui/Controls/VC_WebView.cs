/*
 * A WebView joined to a PinchToZoomContainer. The constructor adds a pinch gesture recognizer
 * whose updates go to the container's OnPinchUpdated handler, and it makes this view the
 * container's Content. IsPinchZoom reads and writes the container's AllowPinchZoom, so it switches
 * zoom on or off.
 */
using Xamarin.Forms;
using LandeTec.GarneLorMods;

namespace LandeTec.Ui.Controls
{
    public class VC_WebView : WebView
    {
        public PinchToZoomContainer WebViewPinchContainer = new PinchToZoomContainer();
        public bool IsPinchZoom {
            get { return WebViewPinchContainer.AllowPinchZoom; }
            set { WebViewPinchContainer.AllowPinchZoom = value;} }

        public string name { get; set; }

        public VC_WebView()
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
