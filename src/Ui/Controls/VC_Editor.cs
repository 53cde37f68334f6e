using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Editor with a floating DisplayLabel that the layout positions and toggles.
    /// </summary>
    public class VC_Editor : Editor
    {
        public string name { get; set; }
        public string Title { get; set; }
        public VC_Label DisplayLabel { get; set; }

        public void SetKeyboard(string type)
        {
            Keyboard = GetKeyboard(type, Keyboard);
        }

        /// <summary>
        /// Number-like data types give the numeric keyboard; other names are the keyboard names,
        /// in any case. An unknown name keeps the current keyboard.
        /// </summary>
        internal static Keyboard GetKeyboard(string type, Keyboard current)
        {
            switch ((type ?? "").Trim().ToLower())
            {
                case "integer":
                case "decimal":
                case "numeric":
                case "measurement":
                case "number":
                    return Keyboard.Numeric;
                case "text":
                    return Keyboard.Text;
                case "email":
                    return Keyboard.Email;
                case "telephone":
                    return Keyboard.Telephone;
                case "url":
                    return Keyboard.Url;
                case "chat":
                    return Keyboard.Chat;
                case "plain":
                    return Keyboard.Plain;
                case "default":
                    return Keyboard.Default;
            }
            return current;
        }
    }
}
