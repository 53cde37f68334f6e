using Xamarin.Forms;

namespace LandeTec.Interfaces
{
    /// <summary>
    /// Receives the swipe direction that SwipeListener detected on a view.
    /// </summary>
    public interface ISwipeCallBack
    {
        void onLeftSwipe(View view);
        void onRightSwipe(View view);
        void onTopSwipe(View view);
        void onBottomSwipe(View view);
        void onNothingSwiped(View view);
    }
}
