using System;
using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Time picker that can hold no time: NullableTime is null for no time.
    /// </summary>
    public class VC_TimePicker : TimePicker
    {
        public string name { get; set; }

        private TimeSpan? _nullableTime;
        public TimeSpan? NullableTime
        {
            get { return _nullableTime; }
            set
            {
                _nullableTime = value;
                if (value.HasValue)
                    Time = value.Value;
            }
        }
    }
}
