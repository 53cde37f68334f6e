using System.Globalization;

namespace LandeTec.Interfaces
{
    /// <summary>
    /// The device's current culture.
    /// </summary>
    public interface Ilocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
