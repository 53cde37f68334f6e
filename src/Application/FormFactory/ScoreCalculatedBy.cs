namespace LandeTec.Application.FormFactory
{
    /// <summary>
    /// How a question's or section's score is made; Highest is the default.
    /// </summary>
    public enum ScoreCalculatedBy { Highest = 0, Sum, Count, Skip }
}
