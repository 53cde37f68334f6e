namespace LandeTec.Ui.Models
{
    /// <summary>
    /// Size of the page at one moment; wider than tall is landscape, and the -100 x -100 start
    /// value is undefined.
    /// </summary>
    public class PageLayoutData
    {
        public enum Orientation { Undefined, Portrait, Landscape }

        public double PageWidth { get; }
        public double PageHeight { get; }
        public Orientation PageOrientation { get; }

        public PageLayoutData(double width, double height)
        {
            PageWidth = width;
            PageHeight = height;
            if (width < 0 || height < 0)
                PageOrientation = Orientation.Undefined;
            else
                PageOrientation = width > height ? Orientation.Landscape : Orientation.Portrait;
        }
    }
}
