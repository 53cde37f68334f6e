/*
 * A ScrollView that remembers a scroll offset in CurrentX and CurrentY and can scroll back to it.
 * ResetScrollPositionAsync queues ScrollToAsync to that offset on the main thread.
 * ResetScrollToTop zeroes the offset first, so the restore goes to the origin.
 */
using System;
using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    public class VC_ScrollView : ScrollView
    {

        public string name { get; set; }
        public double CurrentY = 0.0;
        public double CurrentX = 0.0;
        public VC_ScrollView()
        {
        }

        public void ResetScrollValues()
        {
            CurrentY = 0.0;
            CurrentX = 0.0;
        }

        public void ResetScrollToTop()
        {
            ResetScrollValues();
            ResetScrollPositionAsync();
        }

        public void ResetScrollPositionAsync(bool animated = false)
        {
            // The catch covers only queuing the work; the awaited scroll runs later, outside this
            // try.
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ScrollToAsync(CurrentX, CurrentY, animated);
                });
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }
    }
}
