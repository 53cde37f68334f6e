/*
 * Wraps a platform image helper for image dimensions and turns base64 text into a Xamarin.Forms
 * image source, logging and returning null when decoding fails.
 */
using System;
using System.Collections.Generic;

namespace LandeTec.Utilities
{
    public static class ImageTransform
    {
        public static Dictionary<string, float> GetHeightWidth(string image)
        {
            return LandeTec.Droid.Ui.Utilities.ImageEdit.getHeightWidth(image);
        }


        public static Xamarin.Forms.ImageSource GetImageSource(string binary64)
        {
            try
            {
                byte[] imageAsBytes = System.Convert.FromBase64String(binary64);
                // The bytes are decoded once; each stream request gets a new MemoryStream over
                // them.
                return Xamarin.Forms.ImageSource.FromStream(
                   () => { return new System.IO.MemoryStream(imageAsBytes); });
            }
            catch(Exception e)
            {
                LandeTec.GarneLorMods.Utilities.Log("Error converting image: " + e.ToString());
                return null;
            }
        }

    }
}
