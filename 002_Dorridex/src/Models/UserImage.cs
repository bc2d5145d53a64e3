using System;
using Parse;

namespace Dorridex.Models
{
	/// <summary>
	/// A picture of a user; inactive ones are removed from their pictures.
	/// </summary>
	[ParseClassName("UserImage")]
	public class UserImage : ParseObject, IUserImage
	{
		public string Id { get { return ObjectId; } }

		[ParseFieldName("user")]
		public User User {
			get { return GetProperty<User>("User"); }
			set { SetProperty(value, "User"); }
		}

		[ParseFieldName("image")]
		public ParseFile Image {
			get { return GetProperty<ParseFile>("Image"); }
			set { SetProperty(value, "Image"); }
		}

		[ParseFieldName("isActive")]
		public bool IsActive {
			get { return GetProperty<bool>("IsActive"); }
			set { SetProperty(value, "IsActive"); }
		}

		/// <summary>
		/// Null when there is no image file.
		/// </summary>
		public Uri Url {
			get { return Image == null ? null : Image.Url; }
		}
	}
}
