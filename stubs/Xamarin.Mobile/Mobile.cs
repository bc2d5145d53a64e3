// Replacement for Xamarin.Mobile over the stand-in device: the GPS answers the position that the
// setting DORRIDEX_GPS gives ("latitude,longitude"; none: location off); the camera and the
// gallery are the device's apps that Activity.StartActivityForResult plays.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin.Geolocation
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class Geolocator
    {
        public Geolocator(Context context)
        {
        }

        public double DesiredAccuracy { get; set; }

        public bool IsListening { get; private set; }

        public bool IsGeolocationEnabled
        {
            get { return Fix() != null; }
        }

        /// <summary>
        /// Only the flag changes here, and no position is ever pushed. The library's Geolocator
        /// raises PositionChanged while it is listening.
        /// </summary>
        public void StartListening(int minTime, double minDistance)
        {
            IsListening = true;
        }

        public void StopListening()
        {
            IsListening = false;
        }

        /// <summary>
        /// The timeout is ignored: the setting is read at once. The library waits up to that many
        /// milliseconds for a fix.
        /// </summary>
        public Task<Position> GetPositionAsync(int timeout)
        {
            var position = Fix();
            if (position == null)
                throw new GeolocationException("Location is off.");
            return Task.FromResult(position);
        }

        static Position Fix()
        {
            var setting = Environment.GetEnvironmentVariable("DORRIDEX_GPS");
            if (string.IsNullOrWhiteSpace(setting))
                return null;
            var parts = setting.Split(',');
            return new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Accuracy = 10,
                Timestamp = DateTimeOffset.Now
            };
        }
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(string message) : base(message)
        {
        }
    }
}

namespace Xamarin.Media
{
    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public string Directory { get; set; }
    }

    public class MediaPicker
    {
        public MediaPicker(Context context)
        {
        }

        public Intent GetTakePhotoUI(StoreCameraMediaOptions options)
        {
            return new Intent("android.media.action.IMAGE_CAPTURE").PutExtra("name", Path.Combine(options.Directory ?? "", options.Name ?? ""));
        }

        public Intent GetPickPhotoUI()
        {
            return new Intent(Intent.ActionPick).SetType("image/*");
        }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
        }
    }

    public static class MediaFileExtensions
    {
        /// <summary>
        /// The picture that the camera or the gallery handed back; null when there is none.
        /// </summary>
        public static Task<MediaFile> GetMediaFileExtraAsync(this Intent self, Context context)
        {
            var path = self?.GetStringExtra("path");
            return Task.FromResult(path == null ? null : new MediaFile(path));
        }
    }
}
