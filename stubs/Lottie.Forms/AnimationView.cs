// Stand-in for the Lottie.Forms package (not served here): only the members LandeTec calls.
using System;
using Xamarin.Forms;

namespace Lottie.Forms
{
    /// <summary>A view playing an animation file. There is no renderer: a play lasts
    /// <see cref="Duration"/> on the Forms timer, then <see cref="OnFinish"/> is raised.</summary>
    public class AnimationView : View
    {
        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), false,
                propertyChanged: (bindable, oldValue, newValue) => ((AnimationView)bindable).PlayIfAuto());

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView), null);

        private int _playCount;

        /// <summary>Raised on the timer when a play has run its length.</summary>
        public event EventHandler OnFinish;

        /// <summary>Plays on its own once the view is placed in a layout.</summary>
        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        /// <summary>The animation file's name.</summary>
        public string Animation
        {
            get { return (string)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        /// <summary>How long one play lasts.</summary>
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(1);

        public bool IsPlaying { get; private set; }

        /// <summary>Starts the animation from the beginning; a play already running is superseded.</summary>
        public void Play()
        {
            int play = ++_playCount;
            IsPlaying = true;
            Device.StartTimer(Duration, () =>
            {
                if (play == _playCount)
                {
                    IsPlaying = false;
                    OnFinish?.Invoke(this, EventArgs.Empty);
                }
                return false;
            });
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            PlayIfAuto();
        }

        private void PlayIfAuto()
        {
            if (AutoPlay && Parent != null && !IsPlaying)
                Play();
        }
    }
}
