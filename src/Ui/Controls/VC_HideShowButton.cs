namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Image-style hide/show button of the hidebutton element.
    /// </summary>
    public class VC_HideShowButton : VC_Image
    {
    }
}
