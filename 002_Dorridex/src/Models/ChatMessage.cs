/*
 * Parse-stored chat message holding sender, recipient, text and a read flag, with a computed check
 * for whether the logged-in Parse user sent it.
 */
using Parse;

namespace Dorridex.Models
{
	[ParseClassName("ChatMessage")]
	public class ChatMessage : ParseObject, IChatMessage
	{
		[ParseFieldName("from")]
		public IUser From {
			get { return GetProperty<User>("From"); }
			set { SetProperty(value, "From"); }
		}

		[ParseFieldName("to")]
		public IUser To {
			get { return GetProperty<User>("To"); }
			set { SetProperty(value, "To"); }
		}

		[ParseFieldName("isRead")]
		public bool IsRead {
			get { return GetProperty<bool>("IsRead"); }
			set { SetProperty(value, "IsRead"); }
		}

		[ParseFieldName("message")]
		public string Message {
			get { return GetProperty<string>("Message"); }
			set { SetProperty(value, "Message"); }
		}

		/// <summary>
		/// False when the message has no sender or nobody is logged in; otherwise it compares the
		/// sender's Id with the current user's object id.
		/// </summary>
		public bool IsSentByCurrentUser {
			get { return From != null && ParseUser.CurrentUser != null && From.Id == ParseUser.CurrentUser.ObjectId; }
		}

		public ChatMessage()
		{
			
		}

		/// <summary>
		/// Sets IsRead to false explicitly, so a message built here starts out unread.
		/// </summary>
		public ChatMessage(IUser from, IUser to, string message)
		{
			From = from;
			To = to;
			Message = message;
			IsRead = false;
		}
	}
}
