namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Image of the imageborder element; the border look is built in.
    /// </summary>
    public class VC_BorderImage : VC_Image
    {
    }
}
