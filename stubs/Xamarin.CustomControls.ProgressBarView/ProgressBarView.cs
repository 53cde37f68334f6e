// Stand-in for the Xamarin.CustomControls.ProgressBarView package (not served here): only the members LandeTec calls.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CustomControls
{
    /// <summary>A progress bar. There is no renderer: the host draws it from these properties.</summary>
    public class ProgressBarView : View
    {
        public static readonly BindableProperty ShowLabelProperty =
            BindableProperty.Create(nameof(ShowLabel), typeof(bool), typeof(ProgressBarView), true);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(ProgressBarView), Color.Default);

        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBarView), 0d);

        public bool ShowLabel
        {
            get { return (bool)GetValue(ShowLabelProperty); }
            set { SetValue(ShowLabelProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>Progress, 0 to 100.</summary>
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        /// <summary>Moves the bar to <paramref name="value"/>. Nothing is drawn in between, so it
        /// gets there at once.</summary>
        public Task ProgressTo(double value, uint length, Easing easing)
        {
            Progress = value;
            return Task.CompletedTask;
        }
    }
}
