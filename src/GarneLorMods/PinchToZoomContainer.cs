using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeTec.GarneLorMods
{
    /// <summary>
    /// Scales its Content with a pinch, keeping the scale at least 1 and the content's edges from
    /// pulling inside the container.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        double currentScale = 0;
        double startScale = 1;
        double xOffset = 0;
        double yOffset = 0;

        public bool AllowPinchZoom;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        public void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (!AllowPinchZoom)
                return;
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                // Anchoring at the top-left lets translation alone place the pinch point.
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }
            if (e.Status == GestureStatus.Running)
            {
                // Calculate the scale factor to be applied.
                currentScale += (e.Scale - 1) * startScale;
                // e.Scale is the change since the last update, so with startScale 1 a step of 1.1
                // adds 0.1. Max also lifts the initial 0 to 1.
                currentScale = Math.Max(1, currentScale);

                // The ScaleOrigin is in relative coordinates to the wrapped user interface element,
                // so get the X pixel coordinate.
                double renderedX = Content.X + xOffset;
                double deltaX = renderedX / Width;
                double deltaWidth = Width / (Content.Width * startScale);
                double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                // The ScaleOrigin is in relative coordinates to the wrapped user interface element,
                // so get the Y pixel coordinate.
                double renderedY = Content.Y + yOffset;
                double deltaY = renderedY / Height;
                double deltaHeight = Height / (Content.Height * startScale);
                double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                // Calculate the transformed element pixel coordinates.
                double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                // Apply translation based on the change in origin.
                Content.TranslationX = targetX.Clamp(-Content.Width * (currentScale - 1), 0);
                // Both clamps keep translation within [-size*(scale-1), 0]. A width of 300 at
                // scale 2 allows -300 to 0.
                Content.TranslationY = targetY.Clamp(-Content.Height * (currentScale - 1), 0);

                // Apply scale factor
                Content.Scale = currentScale;
            }
            // Offsets are saved only on completion so the next pinch continues from the current
            // pan.
            if (e.Status == GestureStatus.Completed)
            {
                // Store the translation delta's of the wrapped user interface element.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }

        }

    }
}
