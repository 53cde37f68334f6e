using System;
using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Date picker that can hold no date: NullableDate is null until a date is set or picked.
    /// </summary>
    public class VC_DatePicker : DatePicker
    {
        public string Name { get; set; }

        private DateTime? _nullableDate;
        public DateTime? NullableDate
        {
            get { return _nullableDate; }
            set
            {
                _nullableDate = value;
                if (value.HasValue)
                    Date = value.Value;
            }
        }

        public VC_DatePicker()
        {
            DateSelected += (sender, e) => _nullableDate = e.NewDate;
        }
    }
}
