/*
 * Wraps a Parse-stored challenge whose four saved fields go through the Parse property accessors,
 * plus two in-memory flags that feed a combined display state. Changing either flag raises change
 * notifications for itself and for ChallengeStateToUser, so views bound to the combined state
 * refresh even though that property has no setter.
 */
using System;
using Parse;
using Xamarin.Forms;

namespace Dorridex.Models
{
	[ParseClassName("Challenge")]
	public class Challenge : ParseObject, IChallenge
	{
		#region IChallenge implementation
		public string Id { get { return ObjectId; } }

		[ParseFieldName("fromLabel")]
		public string FromLabel {
			get { return GetProperty<string>("FromLabel"); }
			set { SetProperty(value, "FromLabel"); }
		}

		[ParseFieldName("toLabel")]
		public string ToLabel {
			get { return GetProperty<string>("ToLabel"); }
			set { SetProperty(value, "ToLabel"); }
		}

		[ParseFieldName("isActive")]
		public bool IsActive {
			get { return GetProperty<bool>("IsActive"); }
			set { SetProperty(value, "IsActive"); }
		}

		[ParseFieldName("weight")]
		public int Weight {
			get { return GetProperty<int>("Weight"); }
			set { SetProperty(value, "Weight"); }
		}

		/// <summary>
		/// Not a Parse field, so it is neither saved nor loaded and starts false on every instance.
		/// </summary>
		bool _isAlreadyAsked;
		public bool IsAlreadyAsked {
			get { return _isAlreadyAsked; }
			set {
				_isAlreadyAsked = value;
				OnPropertyChanged();
				OnPropertyChanged("ChallengeStateToUser");
			}
		}

		bool _isSelected;
		public bool IsSelected {
			get { return _isSelected; }
			set {
				_isSelected = value;
				OnPropertyChanged();
				OnPropertyChanged("ChallengeStateToUser");
			}
		}

		/// <summary>
		/// Maps the two flags to one of four states; for example IsAlreadyAsked true with
		/// IsSelected false gives UnselectedAsked, and both false gives Unselected.
		/// </summary>
		public ChallengeStateToUserType ChallengeStateToUser {
			get {
				if (IsAlreadyAsked) {
					if (!IsSelected) {
						return ChallengeStateToUserType.UnselectedAsked;
					} else {
						return ChallengeStateToUserType.SelectedAsked;
					}
				} else {
					if (!IsSelected) {
						return ChallengeStateToUserType.Unselected;
					} else {
						return ChallengeStateToUserType.Selected;
					}
				}
			}
		}

		private string TranslateParse(string text) {
			return Resources.Strings.ResourceManager.GetString(text.Replace(" ", String.Empty)) ?? text;
		}

		#endregion
	}

}
