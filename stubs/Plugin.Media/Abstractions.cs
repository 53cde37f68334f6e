// Stand-in for the Plugin.Media package (not served here): only the members LandeTec calls.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    /// <summary>A camera.</summary>
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        /// <summary>Takes a photo and stores it as the options say; null when the user cancels.</summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    /// <summary>Size of a photo, relative to the camera's full size.</summary>
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    /// <summary>Where a photo is stored and how large it is.</summary>
    public class StoreCameraMediaOptions
    {
        /// <summary>Folder under the app's personal folder.</summary>
        public string Directory { get; set; }

        /// <summary>File name.</summary>
        public string Name { get; set; }

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public bool? AllowCropping { get; set; }

        /// <summary>Bound on the longer side when <see cref="PhotoSize"/> is <see cref="Abstractions.PhotoSize.MaxWidthHeight"/>.</summary>
        public int? MaxWidthHeight { get; set; }
    }

    /// <summary>A stored photo.</summary>
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>A new stream over the photo's bytes, positioned at the start.</summary>
        public Stream GetStream()
        {
            return new MemoryStream(File.ReadAllBytes(Path), false);
        }
    }
}
