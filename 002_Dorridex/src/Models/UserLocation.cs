/*
 * Maps a Parse "UserLocation" row: a user's id, a place given by city, locality and country, its
 * coordinates as a ParseGeoPoint, and a counter.
 */
using Parse;

namespace Dorridex.Models
{
	/// <summary>
	/// A place where a user was located, counted each time they are found there again.
	/// </summary>
	[ParseClassName("UserLocation")]
	public class UserLocation : ParseObject
	{
		public UserLocation()
		{
		}

		/// <summary>
		/// Copies a reverse-geocoded GeoPoint into a new row for the user, starting Count at 1; a
		/// null user throws on reading ObjectId.
		/// </summary>
		public UserLocation(GeoPoint point, User user)
		{
			UserId = user.ObjectId;
			Count = 1;
			City = point.City;
			Locality = point.Locality;
			Country = point.Country;
			// ParseGeoPoint takes latitude first, then longitude.
			Location = new ParseGeoPoint(point.Latitude, point.Longitude);
		}

		[ParseFieldName("userId")]
		public string UserId {
			get { return GetProperty<string>("UserId"); }
			set { SetProperty(value, "UserId"); }
		}

		[ParseFieldName("count")]
		public int Count {
			get { return GetProperty<int>("Count"); }
			set { SetProperty(value, "Count"); }
		}

		[ParseFieldName("city")]
		public string City {
			get { return GetProperty<string>("City"); }
			set { SetProperty(value, "City"); }
		}

		[ParseFieldName("locality")]
		public string Locality {
			get { return GetProperty<string>("Locality"); }
			set { SetProperty(value, "Locality"); }
		}

		[ParseFieldName("country")]
		public string Country {
			get { return GetProperty<string>("Country"); }
			set { SetProperty(value, "Country"); }
		}

		[ParseFieldName("location")]
		public ParseGeoPoint Location {
			get { return GetProperty<ParseGeoPoint>("Location"); }
			set { SetProperty(value, "Location"); }
		}
	}
}
