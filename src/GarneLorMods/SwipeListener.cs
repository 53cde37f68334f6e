/*
 * Turns a pan on a view into a single swipe callback. The constructor attaches a new
 * PanGestureRecognizer to the given view. Running updates record the total pan distance, and
 * Completed picks a direction and calls the matching ISwipeCallBack method with the view.
 */
using System;
using LandeTec.Interfaces;
using Xamarin.Forms;

namespace LandeTec.GarneLorMods
{
    public class SwipeListener : PanGestureRecognizer
    {
        private ISwipeCallBack mISwipeCallback;
        double translatedX = 0,  translatedY = 0;
        public SwipeListener(View view, ISwipeCallBack iSwipeCallBack)
        {
            mISwipeCallback = iSwipeCallBack;
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            view.GestureRecognizers.Add(panGesture);
        }
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            View view = (View)sender;

            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    try
                    {
                        translatedX = e.TotalX;
                        translatedY = e.TotalY;
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case GestureStatus.Completed:
                    // The axis with the larger absolute distance wins, and its sign gives the
                    // direction; equal distances or no movement call onNothingSwiped. Example:
                    // TotalX -50 and TotalY 20 give a left swipe, while TotalX 30 and TotalY -30
                    // call onNothingSwiped.
                    if (translatedX<0 && Math.Abs(translatedX)>Math.Abs(translatedY))
                        mISwipeCallback.onLeftSwipe(view);
                    else if (translatedX>0 && translatedX > Math.Abs(translatedY))
                        mISwipeCallback.onRightSwipe(view);
                    else if (translatedY<0 && Math.Abs(translatedY)>Math.Abs(translatedX))
                        mISwipeCallback.onTopSwipe(view);
                    else if (translatedY>0 && translatedY>Math.Abs(translatedX))
                        mISwipeCallback.onBottomSwipe(view);
                    else
                        mISwipeCallback.onNothingSwiped(view);
                    break;
            }
        }
    }
}
