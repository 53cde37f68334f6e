namespace LandeTec.Interfaces
{
    /// <summary>
    /// The platform's version of the framework, in digits and dots.
    /// </summary>
    public interface IApplicationVersion
    {
        string GetVersion();
    }
}
