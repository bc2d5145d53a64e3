/*
 * Maps a Parse "UserChallenge" row that links a sender, a recipient and a challenge, with an
 * optional answer picture and a read flag for each side. CreationDate, Answer and IsAnswered are
 * derived from the stored fields and have no field of their own.
 */
using System;
using Parse;

namespace Dorridex.Models
{
	/// <summary>
	/// A challenge sent by one user to another, and the picture that answers it.
	/// </summary>
	[ParseClassName("UserChallenge")]
	public class UserChallenge : ParseObject, IUserChallenge
	{
		/// <summary>
		/// Parse builds fetched objects through this parameterless constructor.
		/// </summary>
		public UserChallenge()
		{
		}

		/// <summary>
		/// A new challenge from the signed-in user, unread on both sides.
		/// </summary>
		public UserChallenge(IUser targetuser, IChallenge challenge)
		{
			// The as cast gives null when nobody is signed in or the current user is not a User.
			FromUser = ParseUser.CurrentUser as User;
			ToUser = targetuser;
			Challenge = challenge;
			IsChallengeReadByRecipient = false;
			IsAnswerReadBySender = false;
		}

		public string Id { get { return ObjectId; } }

		[ParseFieldName("challenge")]
		public IChallenge Challenge {
			get { return GetProperty<Challenge>("Challenge"); }
			set { SetProperty(value, "Challenge"); }
		}

		[ParseFieldName("fromUser")]
		public IUser FromUser {
			get { return GetProperty<User>("FromUser"); }
			set { SetProperty(value, "FromUser"); }
		}

		[ParseFieldName("toUser")]
		public IUser ToUser {
			get { return GetProperty<User>("ToUser"); }
			set { SetProperty(value, "ToUser"); }
		}

		[ParseFieldName("answerImage")]
		public ParseFile AnswerImage {
			get { return GetProperty<ParseFile>("AnswerImage"); }
			set { SetProperty(value, "AnswerImage"); }
		}

		public DateTime CreationDate {
			// An unsaved object has no CreatedAt, so this returns DateTime.MinValue.
			get { return CreatedAt ?? default(DateTime); }
		}

		public Uri Answer {
			get { return AnswerImage == null ? null : AnswerImage.Url; }
		}

		public bool IsAnswered {
			// Counts as answered as soon as an answer file is set, even before the object is
			// saved.
			get { return AnswerImage != null; }
		}

		[ParseFieldName("isReadByRecipient")]
		public bool IsChallengeReadByRecipient {
			get { return GetProperty<bool>("IsChallengeReadByRecipient"); }
			set { SetProperty(value, "IsChallengeReadByRecipient"); }
		}

		[ParseFieldName("isAnswerReadBySender")]
		public bool IsAnswerReadBySender {
			get { return GetProperty<bool>("IsAnswerReadBySender"); }
			set { SetProperty(value, "IsAnswerReadBySender"); }
		}
	}
}
