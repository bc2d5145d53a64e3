/*
 * Parse-stored record linking a user to another user, with a saved active flag and an unsaved
 * NewMessageToRead flag.
 */
using Parse;

namespace Dorridex.Models
{
	[ParseClassName("ChatEnabledUser")]
	public class ChatEnabledUser : ParseObject, IChatEnabledUser
	{
		[ParseFieldName("user")]
		public IUser User {
			get { return GetProperty<User>("User"); }
			set { SetProperty(value, "User"); }
		}

		[ParseFieldName("userEnabled")]
		public IUser UserEnabled {
			get { return GetProperty<User>("UserEnabled"); }
			set { SetProperty(value, "UserEnabled"); }
		}

		[ParseFieldName("isActive")]
		public bool IsActive {
			get { return GetProperty<bool>("IsActive"); }
			set { SetProperty(value, "IsActive"); }
		}

		/// <summary>
		/// Kept only in memory; setting it raises a change notification so bound views update.
		/// </summary>
		private bool _newMessageToRead;
		public bool NewMessageToRead {
			get { return _newMessageToRead; }
			set {
				_newMessageToRead = value;
				OnPropertyChanged();
			}
		}
	}

}
