/*
 * Maps a Parse "Translation" row to ITranslation: each property reads and writes its field through
 * GetProperty and SetProperty, and Id is the object's ObjectId.
 */
using Parse;

namespace Dorridex.Models
{
	/// <summary>
	/// A term's translation into one language, grouped by family.
	/// </summary>
	[ParseClassName("Translation")]
	public class Translation : ParseObject, ITranslation
	{
		public string Id { get { return ObjectId; } }

		/// <summary>
		/// The attribute names the stored field, while GetProperty and SetProperty receive the
		/// property name.
		/// </summary>
		[ParseFieldName("language")]
		public string Language {
			get { return GetProperty<string>("Language"); }
			set { SetProperty(value, "Language"); }
		}

		[ParseFieldName("term")]
		public string Term {
			get { return GetProperty<string>("Term"); }
			set { SetProperty(value, "Term"); }
		}

		[ParseFieldName("termTranslation")]
		public string TermTranslation {
			get { return GetProperty<string>("TermTranslation"); }
			set { SetProperty(value, "TermTranslation"); }
		}

		[ParseFieldName("family")]
		public string Family {
			get { return GetProperty<string>("Family"); }
			set { SetProperty(value, "Family"); }
		}
	}
}
