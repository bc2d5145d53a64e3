/*
 * Android implementations of the platform services: location tracking and reverse geocoding,
 * taking or picking a photo, resizing and cropping images, an account-deletion request by email
 * and the device culture. Photo capture and picking share one pending TaskCompletionSource; each
 * call replaces it, starts an activity on MainActivity and waits until CameraCallback completes
 * it. CameraCallback also records the photo's EXIF rotation in a static field that Resize reads
 * later, so a photo is resized only after it has been obtained. Resize caches its output under
 * OriginalImage, and CropImageAsync reads a cached bitmap and caches its own output under
 * CroppedImage.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Geolocation;
using Xamarin.Media;
using Android.Content;

using Android.Graphics;
using Dorridex.Models;
using Newtonsoft.Json.Linq;
using Dorridex.Droid;
using Newtonsoft.Json;
using Android.Media;
using System.Net.Http;

[assembly: Dependency(typeof(Dorridex.Services.PlatformServices))]

namespace Dorridex.Services
{	
	public class PlatformServices : IPlatformServices
	{
		/// <summary>
		/// Static and set by SetRotationAngle, so it holds the angle of the last photo returned
		/// through CameraCallback and applies to the next Resize on any instance.
		/// </summary>
		private static int imageRotation = 0;

		#region ILocalizeServices implementation
		/// <summary>
		/// Shared by GetCameraAsync and GetImageAsync; a second request made before the first
		/// returns replaces it, and CameraCallback completes whichever one is current.
		/// </summary>
		TaskCompletionSource<Stream> _cameraTcs;

		Geolocator _locator;

		/// <summary>
		/// Creates the locator once and returns early while it is already listening, so repeated
		/// calls start listening only once.
		/// </summary>
		public void StartListeningForLocation() {
			if (_locator == null)
			{
				_locator = new Geolocator(Forms.Context) { DesiredAccuracy = 1000 };
			}

			if (_locator.IsListening) return;

			_locator.StartListening(0, 1000);		
		}

		public void StopListeningForLocation() {
			if (_locator != null)
			{
				_locator.StopListening();
			}
		}

		public bool CanGetCurrentLocation() {
			return (_locator != null) && (_locator.IsGeolocationEnabled);
		}

		/// <summary>
		/// Needs StartListeningForLocation to have created the locator first; otherwise the call
		/// throws, and the catch returns a failure, just as it does when the position request
		/// itself fails.
		/// </summary>
		public async Task<ServiceResult<GeoPoint>> GetCurrentLocationAsync() {
			
			try
			{
				var location = await _locator.GetPositionAsync(1000);
				return new ServiceResult<GeoPoint>(new GeoPoint { Longitude = location.Longitude, Latitude = location.Latitude }, RequestStatus.Success, string.Empty);
			}
			catch (Exception ex) {
				System.Console.WriteLine(ex);
				Insights.Report(ex, Insights.Severity.Warning);
				return new ServiceResult<GeoPoint>(null, RequestStatus.Fail, Dorridex.Resources.Strings.LocalizationError);
			}
		}

		/// <summary>
		/// Returns a copy of the input point with City, Locality and Country filled from the
		/// geocoder's JSON response. A point at exactly 0,0 is rejected, and any exception,
		/// including an empty results array, becomes a failure result.
		/// </summary>
		public async Task<ServiceResult<GeoPoint>> ReverseGeocodeLocationAsync(GeoPoint location) {
			// Quick check.
			if (location.Latitude == 0 && location.Longitude == 0) {
				return ServiceResult<GeoPoint>.CreateFail("Invalid location.");
			}

			var result = new GeoPoint { Latitude = location.Latitude, Longitude = location.Longitude };

			try {
				// Invariant culture keeps a dot as the decimal separator whatever the device
				// language; for example 48.85 and 2.35 give 48.85,2.35.
				string latlng = string.Format(CultureInfo.InvariantCulture, "{0},{1}", location.Latitude, location.Longitude);
				using var httpClient = new HttpClient();
				// The setting DORRIDEX_GEOCODER_URL points the lookup at another geocoder.
				var geocoderUrl = System.Environment.GetEnvironmentVariable("DORRIDEX_GEOCODER_URL") ?? "https://maps.googleapis.com/maps/api/geocode/json";
				using var httpResponse = await httpClient.GetAsync(geocoderUrl + "?latlng=" + latlng + "&key=YOUR_GOOGLE_MAPS_API_KEY");
				httpResponse.EnsureSuccessStatusCode();
				var messageContent = await httpResponse.Content.ReadAsStringAsync();

				var json = JsonConvert.DeserializeObject<JObject>(messageContent);

				var status = json.Value<string>("status");

				if (status != "OK") {
					string message = "Geocoding failed for " + latlng + " : " + status;
					System.Console.WriteLine(message);
					Insights.Report(new InvalidOperationException(message), Insights.Severity.Warning);

					return ServiceResult<GeoPoint>.CreateFail(message);
				}

				var apiresult = json.Value<JArray>("results");

				// Takes the first result whose geometry location type is ROOFTOP, otherwise the
				// first result. If there are no results, final is null and the next line throws
				// into the catch.
				var final = apiresult.FirstOrDefault(a => a.Value<JObject>("geometry").Value<string>("location_type") == "ROOFTOP") ??
							apiresult.FirstOrDefault();

				var test = final.Value<JArray>("address_components").ToList();

				#region City
				var cityComponent = test.FirstOrDefault(c => c.Value<JArray>("types").Values<string>().Contains("locality"));

				if (cityComponent != null) {
					result.City = cityComponent.Value<string>("long_name");
				}

				#endregion

				#region Locality
				// Prefers the level 2 administrative area and falls back to level 1; a missing
				// component leaves that field of the copied point unchanged.
				var locality = test.FirstOrDefault(c => c.Value<JArray>("types").Values<string>().Contains("administrative_area_level_2")) ??
							   test.FirstOrDefault(c => c.Value<JArray>("types").Values<string>().Contains("administrative_area_level_1"));

				if (locality != null)
				{
					result.Locality = locality.Value<string>("long_name");
				}

				#endregion

				#region Country
				var countryComponent = test.FirstOrDefault(c => c.Value<JArray>("types").Values<string>().Contains("country"));

				if (countryComponent != null)
				{
					result.Country = countryComponent.Value<string>("long_name");
				}

				return ServiceResult<GeoPoint>.CreateSuccess(result);
				#endregion

			} catch (Exception e) {
				System.Console.Write(e);
				Insights.Report(e, Insights.Severity.Warning);				
				return ServiceResult<GeoPoint>.CreateFail("Error during reverse geocoding.");
			}	
			
		}
		
		/// <summary>
		/// Names the photo after the current time, hands CameraCallback to MainActivity and waits
		/// for it to complete _cameraTcs. A cancelled camera, like a TaskCanceledException, yields
		/// success with a null stream.
		/// </summary>
		public async Task<ServiceResult<Stream>> GetCameraAsync() {

			try
			{
				_cameraTcs = new TaskCompletionSource<Stream>();

				MediaPicker mediaPicker = new MediaPicker(Forms.Context);
				MainActivity mainActivity = Forms.Context as MainActivity;

				var pictureUri = mediaPicker.GetTakePhotoUI(new Xamarin.Media.StoreCameraMediaOptions
				{
					Name = String.Format("Dorridex_{0}.jpg", DateTime.Now.ToString("yy-MM-dd-HH-mm-ss")),
					Directory = "Dorridex"
				});

				mainActivity.ConfigureActivityCallback(CameraCallback);
				mainActivity.StartActivityForResult(pictureUri, 1);

				var _selectedStream = await _cameraTcs.Task;
				return ServiceResult<Stream>.CreateSuccess(_selectedStream);
			}
			catch (TaskCanceledException) {
				// Perhaps task is cancelled
				return ServiceResult<Stream>.CreateSuccess(null);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
				Insights.Report(ex, Insights.Severity.Warning);

				// Anyway, give an explicit message.
				return ServiceResult<Stream>.CreateFail(Resources.Strings.ErrorCamera);
			}
		}

		/// <summary>
		/// Opens an email composer to a fixed recipient with a prefilled deletion request naming
		/// the given address. Nothing is deleted here, and failures are only logged and reported.
		/// </summary>
		public void DeleteAccount(string email) {

			try
			{
				string[] lstToSend = { "Dorridex App <support@appmail.example>" };

				string subject = "Dorridex App - Please delete my account";

				string body = string.Format("Hi,\n\nPlease delete my account '{0}'.\n\nThanks", email);

				Intent intent = new Intent(Android.Content.Intent.ActionSend);
				intent.SetType("message/rfc822");
				intent.PutExtra(Android.Content.Intent.ExtraEmail, lstToSend);
				intent.PutExtra(Android.Content.Intent.ExtraSubject, subject);
				intent.PutExtra(Android.Content.Intent.ExtraText, body);

				var mainActivity = Forms.Context as MainActivity;
				mainActivity.StartActivity(intent);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
				Insights.Report(ex, Insights.Severity.Warning);
			}

		}

		/// <summary>
		/// Same flow as GetCameraAsync but with the photo picker instead of the camera; unlike that
		/// method, a TaskCanceledException here yields a failure with a message.
		/// </summary>
		public async Task<ServiceResult<Stream>> GetImageAsync()
		{

			try
			{
				_cameraTcs = new TaskCompletionSource<Stream>();

				MediaPicker mediaPicker = new MediaPicker(Forms.Context);
				MainActivity mainActivity = Forms.Context as MainActivity;

				var pictureUri = mediaPicker.GetPickPhotoUI();

				mainActivity.ConfigureActivityCallback(CameraCallback);
				mainActivity.StartActivityForResult(pictureUri, 1);

				var _selectedStream = await _cameraTcs.Task;
				return ServiceResult<Stream>.CreateSuccess(_selectedStream);
			}
			catch (TaskCanceledException)
			{
				// Perhaps task is cancelled
				return ServiceResult<Stream>.CreateFail("Sniff, no access to your photo library!\nGo to your phone settings\n(Privacy then Photos)\nand unlock the photo library for Dorridex.");
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
				Insights.Report(ex, Insights.Severity.Warning);

				// Anyway, give an explicit message.
				return ServiceResult<Stream>.CreateFail(Resources.Strings.ErrorCamera);
			}
		}

		/// <summary>
		/// Runs on a worker thread: converts the crop rectangle into pixels of the cached bitmap,
		/// cuts that area out, scales it to 1245 by 597, caches the result and returns it as JPEG
		/// at quality 80.
		/// </summary>
		public async Task<ServiceResult<Stream>> CropImageAsync(string cachekey, Rectangle cropping, double imageviewwidth)
		{
			try
			{
				return await Task.Run<ServiceResult<Stream>>(() => {
					// Load bitmap to memory (original file can be HUGE).
					var bitmap = DataCacheService.Default.GetFromCache<Bitmap>(cachekey);

					float factor = Android.Content.Res.Resources.System.DisplayMetrics.Density;

					// Convert cropping in pixel.
					double ratio = imageviewwidth * factor / bitmap.Width;
					// The crop is taken in the units of imageviewwidth times the display density.
					// For example, a 320 wide view at density 2 spans 640; over a 1280 pixel
					// bitmap the ratio is 0.5, so a crop left of 100 becomes 200 pixels.
					int newleft = (int)(cropping.Left / ratio);
					int newtop = (int)(cropping.Top / ratio);
					int newwidth = (int)(cropping.Width / ratio);
					int newheight = (int)(cropping.Height / ratio);

					// -------------- WHY ???????? -> Sometimes there are slight inconcistences (about 1 px) between 
					// ratio calculations in the BoxView and the calculation done when the image is passed to the ImageView, 
					// thus cropping sizes must be adjusted...............

					if (newleft + newwidth > bitmap.Width)
					{
						// For example, a left of 1000 with a width of 300 on a 1280 wide bitmap is
						// cut back to a width of 280.
						newwidth = bitmap.Width - newleft;
					}
					if (newtop + newheight > bitmap.Height)
					{
						newheight = bitmap.Height - newtop;
					}
					// ---------------

					var newbitmap = Bitmap.CreateScaledBitmap(Bitmap.CreateBitmap(bitmap, newleft, newtop, newwidth, newheight, null, true), 1245, 597, false);

					// Save image in the cache so that the next wizard window can get the resized image
					DataCacheService.Default.AddToCache("CroppedImage", newbitmap);

					// Rewound so the caller reads the JPEG from its start.
					var stream = new MemoryStream();
					newbitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);
					stream.Seek(0, SeekOrigin.Begin);

					return ServiceResult<Stream>.CreateSuccess(stream);
				});
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
				Insights.Report(ex, Insights.Severity.Warning);

				// Anyway, give an explicit message.
				return ServiceResult<Stream>.CreateFail(Resources.Strings.ErrorCroppingImage);
			}
		}

		/// <summary>
		/// Compresses the cached bitmap at full JPEG quality. If the cache holds no bitmap for the
		/// key, the result is still a success, carrying an empty stream.
		/// </summary>
		public ServiceResult<Stream> ImageToStream(string imagekey)
		{
			try
			{	
				Stream stream;

				// Load bitmap to memory (original file can be HUGE).
				var bitmap = DataCacheService.Default.GetFromCache<Bitmap>(imagekey);

				stream = new MemoryStream();

				if (bitmap != null)
				{
					bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
					stream.Seek(0, SeekOrigin.Begin);
				}

				return ServiceResult<Stream>.CreateSuccess(stream);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
				Insights.Report(ex, Insights.Severity.Warning);

				// Anyway, give an explicit message.
				return ServiceResult<Stream>.CreateFail(Resources.Strings.ErrorLoadingImage);
			}
		}

		/// <summary>
		/// Decodes, downsizes and rotates on a worker thread; any exception's message becomes the
		/// failure text.
		/// </summary>
		public async Task<ServiceResult<Stream>> ResizeImageAsync(Stream imagestream) {
			try
			{
                return ServiceResult<Stream>.CreateSuccess(await Task.Run<Stream>(() => {
                    return Resize(imagestream);
                }));
			}
			catch (Exception ex) {
				System.Console.WriteLine(ex);
				Insights.Report(ex, Insights.Severity.Warning);

				// Anyway, give an explicit message.
				return ServiceResult<Stream>.CreateFail(ex.Message);
			}
		}

		#endregion

		/// <summary>
		/// Java locales use an underscore, as in fr_FR, which becomes fr-FR for CultureInfo.
		/// </summary>
		public ServiceResult<CultureInfo> GetCurrentCultureInfo ()
		{
			return ServiceResult<CultureInfo>.CreateSuccess(
				new CultureInfo(Java.Util.Locale.Default.ToString().Replace("_", "-")));
		}

		/// <summary>
		/// Completes _cameraTcs in every outcome: null when the user cancels or no media file comes
		/// back, the photo copied into a rewound memory stream on success, and the exception
		/// otherwise. Being async void, it cannot be awaited, so the waiting request sees its
		/// result only through the task; requestCode is not checked.
		/// </summary>
		async void CameraCallback(int requestCode, Android.App.Result resultCode, Intent data)
		{

			MemoryStream result = null;

			try
			{
				if (resultCode == Android.App.Result.Canceled)
				{
					_cameraTcs.SetResult(null);
					return;
				}

				var mediaFile = await data.GetMediaFileExtraAsync(Forms.Context);

				if (mediaFile != null)
				{
					try {
						// Records the EXIF rotation before copying, so the later Resize uses this
						// photo's angle.
						SetRotationAngle(mediaFile.Path);
						result = new MemoryStream();
						using (var mediaStream = mediaFile.GetStream())
							await mediaStream.CopyToAsync(result);
						result.Seek(0, SeekOrigin.Begin);
						_cameraTcs.SetResult(result);
					} finally {
						mediaFile.Dispose();
					}
				} else {
					_cameraTcs.SetResult(null);
				}
				
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
				Insights.Report(ex, Insights.Severity.Warning);

                if (result != null) {
                    result.Dispose();
                    result = null;
                }
                    
				_cameraTcs.SetException(ex);
			}
		}

		/// <summary>
		/// Maps the EXIF orientation to 0, 90, 180 or 270 degrees. Normal, undefined, flips and
		/// transposes give 0, and any value not listed gives 90.
		/// </summary>
		private static void SetRotationAngle(string path)
		{
			ExifInterface exif = new ExifInterface(path);
			var curOrientation = (Android.Media.Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Android.Media.Orientation.Undefined);

			int currentAngle = 0;

			switch (curOrientation)
			{
				case Android.Media.Orientation.Rotate180:
					currentAngle = 180;
					break;
				case Android.Media.Orientation.Rotate90:
					currentAngle = 90;
					break;
				case Android.Media.Orientation.Rotate270:
					currentAngle = 270;
					break;
				case Android.Media.Orientation.Undefined:
				case Android.Media.Orientation.Normal:
				case Android.Media.Orientation.FlipHorizontal:
				case Android.Media.Orientation.FlipVertical:
				case Android.Media.Orientation.Transpose:
				case Android.Media.Orientation.Transverse:
					break;
				default:
					currentAngle = 90;
					break;

			}

			imageRotation = currentAngle;
		}

		/// <summary>
		/// Decodes bounds first to choose a power-of-two sample size, decodes the sampled bitmap,
		/// rotates it, caches it under OriginalImage and returns it as full-quality JPEG. The input
		/// stream is disposed on every path, either after the second decode or in the finally
		/// block.
		/// </summary>
		private Stream Resize(Stream imagestream) {
			MemoryStream result = null;

			try
			{
				// Calculate how much to reduce the image to ease loading
				var options = new BitmapFactory.Options { InJustDecodeBounds = true };

				var mybitmap = BitmapFactory.DecodeStream(imagestream, null, options);
				// The bounds-only decode has read the stream, so it is rewound for the second
				// decode.
				imagestream.Seek(0, SeekOrigin.Begin);

				int resizer = 1;
				if ((options.OutHeight > 1920) || (options.OutWidth > 1920))
				{
					// Picks the smallest power of two that brings the longer side to 1920 or less.
					// For example, 4000 gives 1920/4000 = 0.48, then log 0.48 / log 0.5 ≈ 1.06,
					// ceiling 2, sample size 4, about 1000 pixels; 3000 gives a ceiling of 1 and a
					// sample size of 2.
					resizer = (int)Math.Pow(2, (int)Math.Ceiling(Math.Log(1920 / (double)Math.Max(options.OutHeight, options.OutWidth)) / Math.Log(0.5)));
				}


				// Load bitmap to memory (original file can be HUGE).
				var option = new BitmapFactory.Options { InSampleSize = resizer };

				mybitmap = BitmapFactory.DecodeStream(imagestream, null, option);

				imagestream.Dispose();
				imagestream = null;

				// Rotate bitmap if needed
				var mtx = new Matrix();

				// A recorded EXIF angle takes priority; without one, a landscape bitmap is turned
				// 90 degrees so the result is portrait.
				if (imageRotation > 0)
				{
					mtx.SetRotate(imageRotation, mybitmap.Width / 2, mybitmap.Height / 2);
				}
				else
				{
					if (mybitmap.Width > mybitmap.Height)
						mtx.SetRotate(90, mybitmap.Width / 2, mybitmap.Height / 2);
				}

				var resizedbitmap = Bitmap.CreateBitmap(mybitmap, 0, 0, mybitmap.Width, mybitmap.Height, mtx, true);

				// Save image in the cache so that the crop image window can get the resized image
				DataCacheService.Default.AddToCache("OriginalImage", resizedbitmap);

				// Save the resized bitmap to the MemoryStream so that it can go through the PageService.
				result = new MemoryStream();
				resizedbitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, result);
				result.Seek(0, SeekOrigin.Begin);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
				Insights.Report(ex, Insights.Severity.Warning);

				// Disposes a partly written stream before rethrowing, so it is not left open.
				if (result != null) {
					result.Dispose();
					result = null;
				}

				throw;
			} finally {
				if (imagestream != null) {
					imagestream.Dispose();
					imagestream = null;
				}
			}

			// A failure is thrown on, so ResizeImageAsync reports it.
			return result;
		}
	}
}
