using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// File types of a shown document; the name is the file extension.
    /// </summary>
    public enum DocType { pdf, doc, docx, exl }

    /// <summary>
    /// Web view that shows a base64 document; the platform opens the document itself.
    /// </summary>
    public class PDFWebView : WebView
    {
        public static string docType { get; set; }

        public string PDFString { get; set; }
    }
}
