namespace LandeTec.Ui.Models
{
    /// <summary>
    /// Download progress of one application: each of the five content kinds counts 20 percent.
    /// </summary>
    public class LoadingState
    {
        public bool HasImage { get; set; }
        public bool HasMetadata { get; set; }
        public bool HasPages { get; set; }
        public bool HasFormsMeta { get; set; }
        public bool HasForms { get; set; }

        public int Completed
        {
            get
            {
                int done = 0;
                foreach (bool has in new[] { HasImage, HasMetadata, HasPages, HasFormsMeta, HasForms })
                {
                    if (has)
                        done += 20;
                }
                return done;
            }
        }
    }
}
