using Xamarin.Forms;

namespace LandeTec.Effects
{
    /// <summary>
    /// Resolved by the effect group name "LandeTec.Effects"; EntryText passes the text to the
    /// platform effect.
    /// </summary>
    public class ShowHidePassEffect : RoutingEffect
    {
        public string EntryText { get; set; }

        public ShowHidePassEffect() : base("LandeTec.Effects")
        {
        }
    }
}
