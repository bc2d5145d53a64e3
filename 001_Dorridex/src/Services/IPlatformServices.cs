/*
 * Device-side operations called from shared code: location listening and lookup, reverse
 * geocoding, camera and gallery images, cropping, resizing, account deletion and the current
 * culture. Most of them wrap their result in a ServiceResult. RequestStatus has two values,
 * Success and Fail.
 */
using Xamarin.Forms;
using System.IO;
using System.Globalization;
using System.Threading.Tasks;
using Dorridex.Models;

namespace Dorridex.Services

{
    public enum RequestStatus
    {
        Success,
        Fail
    }

    public interface IPlatformServices
    {
        void StartListeningForLocation();
        void StopListeningForLocation();
        bool CanGetCurrentLocation();
        Task<ServiceResult<GeoPoint>> GetCurrentLocationAsync();
        Task<ServiceResult<GeoPoint>> ReverseGeocodeLocationAsync(
            GeoPoint point);
        /// <summary>
        /// Synchronous and returns nothing, so the caller gets no success or failure back.
        /// </summary>
        void DeleteAccount(string email);
        Task<ServiceResult<Stream>> GetCameraAsync();
		Task<ServiceResult<Stream>> GetImageAsync();
        /// <summary>
        /// Takes the source image by cache key, not as a stream, plus the crop rectangle and the
        /// displayed image width.
        /// </summary>
        Task<ServiceResult<Stream>> CropImageAsync(string cachekey, Rectangle cropping, double imageviewwidth);
		ServiceResult<Stream> ImageToStream(string imagekey);
		Task<ServiceResult<Stream>> ResizeImageAsync(Stream imagestream);
        ServiceResult<CultureInfo> GetCurrentCultureInfo();
    }
}
