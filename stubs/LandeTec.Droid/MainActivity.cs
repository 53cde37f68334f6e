// Stand-in for the app's Android activity (src/Droid/MainActivity.cs needs Mono.Android): only the
// members the shared code calls. Opening a document hands it to whoever shows the screen (the host).
using System;

namespace LandeTec.Droid
{
    public class MainActivity
    {
        /// <summary>
        /// Raised with the document's file name in the app folder and its MIME type.
        /// </summary>
        public event Action<string, string> DocumentOpened;

        public void OpenPDF()
        {
            OpenDocument("correspondence.pdf", "pdf");
        }

        public void OpenDocument(string fileName, string docType)
        {
            DocumentOpened?.Invoke(fileName, $"application/{docType}");
        }
    }
}

namespace LandeTec.Droid.Utilities
{
    public static class Context
    {
        /// <summary>
        /// The running activity.
        /// </summary>
        public static object CurrentContext { get; set; }
    }
}
