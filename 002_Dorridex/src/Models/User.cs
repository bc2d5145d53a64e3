/*
 * Extends the Parse user with profile fields read and written through Parse property accessors,
 * and registers itself with the Xamarin.Forms dependency service so IUser can be resolved to it.
 * Enum fields are saved as integers and cast back on read, ImageUrl is derived from the saved
 * image file, and IsLocalProfile lives only in memory.
 */
using System;
using Parse;

[assembly: Xamarin.Forms.Dependency(typeof(Dorridex.Models.User))]

namespace Dorridex.Models
{
	public class User : ParseUser, IUser
	{
		#region IUser implementation

		public string Id { get { return ObjectId; } }

		[ParseFieldName("firstName")]
		public string FirstName {
			get { return GetProperty<string>("FirstName"); }
			set { SetProperty(value, "FirstName"); }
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

		[ParseFieldName("age")]
		public int Age {
			get { return GetProperty<int>("Age"); }
			set { SetProperty(value, "Age"); }
		}

		/// <summary>
		/// Saved as its integer value; reading casts whatever integer is stored back to GenderType,
		/// even one that has no named member, and Category works the same way.
		/// </summary>
		[ParseFieldName("gender")]
		public GenderType Gender {
			get { return (GenderType)GetProperty<int>("Gender"); }
			set { SetProperty((int)value, "Gender"); }
		}

		[ParseFieldName("category")]
		public UserCategoryType Category {
			get { return (UserCategoryType)GetProperty<int>("Category"); }
			set { SetProperty((int)value, "Category"); }
		}

		/// <summary>
		/// Null when no image file is stored, otherwise that file's Url.
		/// </summary>
		public Uri ImageUrl {
			get {
				if (Image == null)
				{
					return null;
				}
				else {
					return Image.Url;
				}
			}
		}

		[ParseFieldName("isActive")]
		public bool IsActive {
			get { return GetProperty<bool>("IsActive"); }
			set { SetProperty(value, "IsActive"); }
		}

		public bool IsLocalProfile { get; set; }

		[ParseFieldName("image")]
		public ParseFile Image {
			get { return GetProperty<ParseFile>("Image"); }
			set { SetProperty(value, "Image"); }
		}

		[ParseFieldName("language")]
		public string Language {
			get { return GetProperty<string>("Language"); }
			set { SetProperty(value, "Language"); }
		}

		/// <summary>
		/// These explicit implementations forward Email and the write-only Password to the
		/// inherited ParseUser members.
		/// </summary>
		string IUser.Email {
			get {
				return Email;
			}
			set {
				Email = value;
			}
		}

		string IUser.Password {
			set {
				Password = value;
			}
		}
		#endregion
	}

}
