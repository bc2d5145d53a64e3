/*
 * Contract for the backend service. It covers sessions and accounts, user location and profile
 * lookup, challenges between users, user images, chat, and installation updates. Most async calls
 * return a ServiceResult, or a ServiceResult wrapping a value, instead of a bare value.
 * CurrentUser, IsLogged and the Challenges list are plain properties beside the async calls.
 */
using System.Collections.Generic;
using System.IO;
using Dorridex.Models;
using System.Threading.Tasks;

namespace Dorridex.Services
{
	public interface IParseService
    {
        IUser CurrentUser { get; }
        bool IsLogged { get; }
        Task<ServiceResult<IUser>> LoginAsync(string email, string password);
        Task<ServiceResult> LogoutAsync();
        Task<ServiceResult> ResetPasswordAsync(string email);
        /// <summary>
        /// Signup takes the new user together with an image stream and a GeoPoint, so an image and
        /// a location are supplied when the account is created.
        /// </summary>
        Task<ServiceResult> SignupAsync(IUser user, 
                                     Stream imagestream,
                                     GeoPoint location);
        Task<ServiceResult<string>> SaveUserPositionAsync(GeoPoint point);
        Task<ServiceResult> IncrementUserPositionAsync(string id);
        Task<ServiceResult> SaveUserAsync();
        Task<ServiceResult> SetDefaultImageAsync(IUserImage userimage);

        /// <summary>
        /// Local and world profile lookups take the same GeoPoint and both return a list of users.
        /// </summary>
        Task<ServiceResult<List<IUser>>> GetLocalProfilesAsync(GeoPoint point);
        Task<ServiceResult<List<IUser>>> GetWorldProfilesAsync(GeoPoint point);

        /// <summary>
        /// InitializeParseClient is synchronous, unlike every other operation here except
        /// ForceRefreshList.
        /// </summary>
        void InitializeParseClient();
        /// <summary>
        /// TrackAppOpenedAsync returns a plain Task, so it sends no ServiceResult back to the
        /// caller.
        /// </summary>
        Task TrackAppOpenedAsync();

		#region Challenges
		/// <summary>
		/// A synchronous list, separate from the async RefreshChallengeListAsync.
		/// </summary>
		List<IChallenge> Challenges { get; }
        Task RefreshChallengeListAsync();
        Task<ServiceResult<List<IUserChallenge>>> GetChallengeListSentByUserAsync();
        Task<ServiceResult<List<IUserChallenge>>> GetChallengeListSentToUserAsync();
        /// <summary>
        /// Unread counts for challenges and details come back as integers wrapped in a
        /// ServiceResult.
        /// </summary>
        Task<ServiceResult<int>> CountUnreadChallengesAsync();
        Task<ServiceResult<int>> CountUnreadDetailsAsync();

        Task<ServiceResult<IUserChallenge>> StartChallengeAsync(IUser targetuser,
                                                        IChallenge challenge);
        Task<ServiceResult> AnswerChallengeAsync(IUserChallenge userchallenge, 
                                        IUserImage userImage);
		#endregion

		#region User Images
		Task<ServiceResult<List<IUserImage>>> GetUserImagesAsync();
		Task<ServiceResult<IUserImage>> SaveUserImageAsync(IUser user, Stream imagestream);
		Task<ServiceResult> UpdateUserImageAsync(IUserImage userimage);
		#endregion

        #region Chat
		Task<ServiceResult<List<IChatEnabledUser>>> GetChatEnabledUsersAsync();
        Task<ServiceResult> EnableChatUserAsync(IUser usertoenable);
        Task<ServiceResult> DisableChatUserAsync(IChatEnabledUser usertodisable);
        Task<ServiceResult<IChatMessage>> SendChatMessageAsync(IUser touser, string text);
		/// <summary>
		/// When unreadOnly is omitted, it is false.
		/// </summary>
		Task<ServiceResult<List<IChatMessage>>> GetNewChatMessagesAsync(
			IUser fromuser, bool unreadOnly = false);
		Task<ServiceResult<int>> CountUnreadChatMessagesAsync();
		/// <summary>
		/// Returns a Task like the async methods, although its name has no Async suffix.
		/// </summary>
		Task<ServiceResult<List<IUserImage>>> GetUserAnswerImages(IUser user);
        /// <summary>
        /// Returns a plain Task with no ServiceResult, so its outcome is not reported back to the
        /// caller.
        /// </summary>
        Task SaveReadChatMessageAsync(IEnumerable<IChatMessage> messages);
		#endregion

		Task<ServiceResult> UpdateInstallationAsync();
        Task<ServiceResult> UpdateChallengsAsync(IUserChallenge challenge);
        /// <summary>
        /// Synchronous and returns nothing.
        /// </summary>
        void ForceRefreshList();
    }
}
