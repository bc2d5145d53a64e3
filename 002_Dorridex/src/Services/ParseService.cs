/*
 * Wraps a Parse backend for a Xamarin.Forms app and is registered as its DependencyService
 * implementation of IParseService. It covers sign-up, login and logout, saved user locations,
 * random pages of local and world profiles, challenges sent between users, user images, chat
 * permissions and messages, and push installation channels. Cached lists of sent and received user
 * challenges and chat-enabled users are each guarded by a "needs refresh" flag. Login, logout,
 * ForceRefreshList and incoming push notifications set these flags; the matching Get methods
 * refetch and then clear them. InitializeParseClient registers the model subclasses and configures
 * the client, so it has to run before any other member talks to the backend.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using Dorridex.Models;
using Parse;
using Xamarin.Forms;
using System.Net.Http;
using Xamarin;
using System.Collections;

[assembly: Dependency(typeof(Dorridex.Services.ParseService))]


namespace Dorridex.Services
{
    public class ParseService : IParseService
    {
        /// <summary>
        /// Page size for the random profile pages and the cap on a chat conversation fetch.
        /// </summary>
        private const int MaxResultsInQuery = 25;

        private List<IChallenge> _challengeList;
        /// <summary>
        /// Guards the received list (ChallengeReceivedList, refetched by
        /// GetChallengeListSentToUserAsync), not ChallengeList, despite the name.
        /// </summary>
        private bool _isChallengeListReceiveNeedsRefresh = true;

        private List<ITranslation> _translationList;

        private List<IUserChallenge> _challengeReceivedList;
        private List<IUserChallenge> _challengeSentList;

        /// <summary>
        /// Guards the sent list (ChallengeSentList, refetched by GetChallengeListSentByUserAsync);
        /// push notifications of type NewAnswer set it.
        /// </summary>
        private bool _isAnswerListReceiveNeedsRefresh = true;

        private List<IChatEnabledUser> _chatUserEnabledList;
        private bool _isChatUserEnabledListNeedsRefresh = true;

        /// <summary>
        /// Subscribes to incoming pushes for the whole life of this instance, so notifications can
        /// mark cached lists as stale.
        /// </summary>
        public ParseService()
        {
            ParsePush.ParsePushNotificationReceived += OnParsePushNotificationReceived;
        }

        public async Task TrackAppOpenedAsync()
        {
            await ParseAnalytics.TrackAppOpenedAsync();
        }

        #region Dorridex Service Interface
        /// <summary>
        /// Filled by RefreshChallengeListAsync; a null backing field is replaced by an empty list,
        /// so readers never see null.
        /// </summary>
        public List<IChallenge> ChallengeList
        {
            get
            {
                return _challengeList ?? (_challengeList = new List<IChallenge>());
            }
            set
            {
                _challengeList = value;
            }
        }

        /// <summary>
        /// Loaded lazily on first read and then kept; assigning null forces the next read to query
        /// again.
        /// </summary>
        public List<ITranslation> TranslationList
        {
            get
            {
                // The getter blocks the calling thread on both queries through
                // Task.Run(...).Result, so the first read waits on the network. If the phone
                // language has no rows, English rows are loaded instead. If that is empty too, the
                // empty list is cached and not queried again.
                if (_translationList == null)
                {
                    var translationquery = new ParseQuery<Translation>().WhereEqualTo("language", AppProperties.GetUserPhoneLanguage);
                    _translationList = Task.Run(() => translationquery.FindAsync()).Result.Cast<ITranslation>().ToList();
                    if (!_translationList.Any())
                    {
                        translationquery = new ParseQuery<Translation>().WhereEqualTo("language", "en");
                        _translationList = Task.Run(() => translationquery.FindAsync()).Result.Cast<ITranslation>().ToList();
                    }
                }
                return _translationList;
            }
            set
            {
                _translationList = value;
            }
        }

        public List<IUserChallenge> ChallengeReceivedList
        {
            get
            {
                return _challengeReceivedList ?? (_challengeReceivedList = new List<IUserChallenge>());
            }
            set
            {
                _challengeReceivedList = value;
            }
        }
        public List<IUserChallenge> ChallengeSentList
        {
            get
            {
                return _challengeSentList ?? (_challengeSentList = new List<IUserChallenge>());
            }
            set
            {
                _challengeSentList = value;
            }
        }
        public List<IChatEnabledUser> ChatUserEnabledList
        {
            get
            {
                return _chatUserEnabledList ?? (_chatUserEnabledList = new List<IChatEnabledUser>());
            }
            set
            {
                _chatUserEnabledList = value;
            }
        }
        /// <summary>
        /// Reads the same backing field as ChallengeList, with no setter.
        /// </summary>
        public List<IChallenge> Challenges
        {
            get
            {
                return _challengeList ?? (_challengeList = new List<IChallenge>());
            }
        }
        /// <summary>
        /// Exposes the shared DataCacheService.Default instance.
        /// </summary>
        public DataCacheService Cache
        {
            get { return DataCacheService.Default; }
        }
        /// <summary>
        /// Marks all three cached user lists as stale so their next Get call refetches them.
        /// TranslationList and ChallengeList are left as they are.
        /// </summary>
        public void ForceRefreshList()
        {
            _isChallengeListReceiveNeedsRefresh = true;
            _isAnswerListReceiveNeedsRefresh = true;
            _isChatUserEnabledListNeedsRefresh = true;
        }

        #endregion

        /// <summary>
        /// Broadcast through MessagingCenter with App.Current as sender; subscribers listen for the
        /// "UserLoggedOut" key.
        /// </summary>
        private void NotifyUserLoggedOut()
        {
            MessagingCenter.Send(App.Current, "UserLoggedOut");
        }

        private void NotifyUserLoggedIn()
        {
            MessagingCenter.Send(App.Current, "UserLoggedIn");
        }

        #region Auth
        /// <summary>
        /// Null when nobody is logged in, or when the current Parse user is not the registered User
        /// subclass.
        /// </summary>
        public IUser CurrentUser
        {
            get { return ParseUser.CurrentUser as User; }
        }

        public bool IsLogged
        {
            get { return CurrentUser != null; }
        }

        /// <summary>
        /// Logs out any previous session first, which empties the cached lists. Then it logs in,
        /// restores the last known location, marks the lists stale and announces the login. Only
        /// connection failures and unknown or invalid credentials become a Fail result; any other
        /// ParseException is rethrown to the caller.
        /// </summary>
        public async Task<ServiceResult<IUser>> LoginAsync(string email, string password)
        {
            try
            {
                await LogoutAsync();
                // Pass the login information to the back end to access the current user
                var user = await ParseUser.LogInAsync(email, password);
                // FetchUserLocation reports and swallows its own errors, so a location lookup
                // failure never fails the login.
                await FetchUserLocation(user.ObjectId);
                ForceRefreshList();
                NotifyUserLoggedIn();
                return new ServiceResult<IUser>(user as User, RequestStatus.Success, string.Empty);
            }
            catch (ParseException ex)
            {
                switch (ex.Code)
                {
                    case ParseException.ErrorCode.ConnectionFailed:
                        return new ServiceResult<IUser>(null, RequestStatus.Fail, "Network connection error");
                    case ParseException.ErrorCode.ObjectNotFound:
                    case ParseException.ErrorCode.EmailNotFound:
                        return new ServiceResult<IUser>(null, RequestStatus.Fail, "Invalid email or password.");
                    default:
                        throw;
                }
            }
        }

        /// <summary>
        /// Picks the saved location with the highest visit count, with ties going to the most
        /// recently updated one, and copies it into AppProperties. Without a row it clears the
        /// stored location and sets the timestamp to DateTime.MinValue. A null UpdatedAt is stored
        /// as default(DateTime).
        /// </summary>
        private async Task FetchUserLocation(string userId)
        {
            try
            {
                // Count is raised by IncrementUserPositionAsync, so places the user returns to
                // most often win this ordering.
                var result = await new ParseQuery<UserLocation>().Where(l => l.UserId == userId).OrderByDescending(l => l.Count).ThenByDescending(l => l.UpdatedAt).FirstOrDefaultAsync();
                if (result != null)
                {
                    AppProperties.UserLastKnownLocation = new GeoPoint()
                    {
                        City = result.City,
                        Country = result.Country,
                        Locality = result.Locality,
                        Latitude = result.Location.Latitude,
                        Longitude = result.Location.Longitude
                    };
                    AppProperties.UserLastKnownLocationId = result.ObjectId;
                    AppProperties.UserLastKnownLocationTimestamp = result.UpdatedAt != null ? (DateTime)result.UpdatedAt : default(DateTime);
                }
                else
                {
                    AppProperties.UserLastKnownLocation = null;
                    AppProperties.UserLastKnownLocationId = null;
                    AppProperties.UserLastKnownLocationTimestamp = DateTime.MinValue;
                }
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
            }
        }

        /// <summary>
        /// The email is lower-cased before sending, so a null email throws before any request. Only
        /// EmailNotFound becomes a Fail result; other Parse errors propagate.
        /// </summary>
        public async Task<ServiceResult> ResetPasswordAsync(string email)
        {
            try
            {
                await ParseUser.RequestPasswordResetAsync(email.ToLowerInvariant());
                return ServiceResult.CreateSuccess();
            }
            catch (ParseException ex)
            {
                if (ex.Code == ParseException.ErrorCode.EmailNotFound)
                {
                    return ServiceResult.CreateFail(ex.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// Runs synchronously and wraps its outcome in a completed Task. The finally block runs on
        /// both paths, including the catch return, so the sent, received and chat lists are emptied
        /// and marked stale even when LogOut throws. UserLoggedOut is only sent when someone was
        /// actually logged in.
        /// </summary>
        public Task<ServiceResult> LogoutAsync()
        {
            try
            {
                if (IsLogged)
                {
                    ParseUser.LogOut();
                    NotifyUserLoggedOut();
                }
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
                return Task.FromResult(new ServiceResult(RequestStatus.Fail, "Error logging out."));
            }
            finally
            {
                ChallengeReceivedList = new List<IUserChallenge>();
                ChallengeSentList = new List<IUserChallenge>();
                ChatUserEnabledList = new List<IChatEnabledUser>();
                _isAnswerListReceiveNeedsRefresh = true;
                _isChallengeListReceiveNeedsRefresh = true;
                _isChatUserEnabledListNeedsRefresh = true;
            }
            return Task.FromResult(ServiceResult.CreateSuccess());
        }

        /// <summary>
        /// The user argument must be the User subclass, because the cast result is used without a
        /// null check. Any prior session is ended first, and the email doubles as the username.
        /// Each save awaits the previous one, so the image file exists before the user record and
        /// the UserImage row point to it. Duplicate username or email and an invalid email map to
        /// localized Fail messages; other Parse errors are rethrown.
        /// </summary>
        public async Task<ServiceResult> SignupAsync(IUser user, Stream imagestream, GeoPoint location)
        {
            var parseuser = user as User;
            try
			{
                await LogoutAsync();
                parseuser.Username = parseuser.Email;
				// Location is optional; without it the user is saved with no city, locality or
				// country.
				if (location != null)
				{
					parseuser.City = location.City;
					parseuser.Locality = location.Locality;
					parseuser.Country = location.Country;
				}
                await parseuser.SignUpAsync();

                // The file name is the user id, an underscore and the local time formatted as
                // yy-MM-dd-HH-mm-ss, with a .jpg extension.
                var imagefile = new ParseFile(string.Format("{0}_{1}.jpg", user.Id, DateTime.Now.ToString("yy-MM-dd-HH-mm-ss")), imagestream);
                await imagefile.SaveAsync();

                parseuser.Image = imagefile;
                await parseuser.SaveAsync();

                var userimage = new UserImage()
                {
                    User = parseuser,
                    Image = imagefile,
                    IsActive = true
                };
                await userimage.SaveAsync();

                return ServiceResult.CreateSuccess();
            }
            catch (ParseException ex)
            {
                switch (ex.Code)
                {
                    case ParseException.ErrorCode.UsernameTaken:
                        return ServiceResult.CreateFail(Resources.Strings.UserAlreadyExists);
                    case ParseException.ErrorCode.InvalidEmailAddress:
                        return ServiceResult.CreateFail(Resources.Strings.UserEmailNotValid);
                    case ParseException.ErrorCode.EmailTaken:
                        return ServiceResult.CreateFail(Resources.Strings.UserAlreadyExists);
                    default:
                        throw;
                }
            }
        }
        #endregion

        #region Stats
        /// <summary>
        /// Saves a new location row for the logged-in user and returns its object id. When nobody
        /// is logged in, it succeeds with an empty id and saves nothing. Any error is reported and
        /// turned into a Fail result.
        /// </summary>
        public async Task<ServiceResult<string>> SaveUserPositionAsync(GeoPoint point)
        {
            try
            {
                var id = string.Empty;
                if (IsLogged)
                {
                    var gp = new UserLocation(point, CurrentUser as User);
                    await gp.SaveAsync();
                    id = gp.ObjectId;
                }
                return ServiceResult<string>.CreateSuccess(id);
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
                return ServiceResult<string>.CreateFail("Could not save user position.");
            }
        }

        /// <summary>
        /// Builds a pointer to an existing location row without fetching it, and asks the server to
        /// add one to its "count" field. This is the count FetchUserLocation sorts on. It does
        /// nothing, and still succeeds, when nobody is logged in.
        /// </summary>
        public async Task<ServiceResult> IncrementUserPositionAsync(string id)
        {
            try
            {
                if (IsLogged)
                {
                    var gp = ParseObject.CreateWithoutData<UserLocation>(id);
                    gp.Increment("count");

                    await gp.SaveAsync();
                }

                return ServiceResult.CreateSuccess();
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
                return ServiceResult.CreateFail("Could not save user position.");
            }
        }

        /// <summary>
        /// Only sends the current user when it has unsaved changes, so repeated calls cost nothing
        /// once saved.
        /// </summary>
        public async Task<ServiceResult> SaveUserAsync()
        {
            try
            {
                if (IsLogged && ParseUser.CurrentUser != null)
                {
                    if (ParseUser.CurrentUser.IsDirty)
                    {
                        await ParseUser.CurrentUser.SaveAsync();
                    }
                }

                return ServiceResult.CreateSuccess();
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
                return ServiceResult.CreateFail("Could not save user.");
            }
        }
        #endregion

        #region Users
        /// <summary>
        /// Sets the given image as the current user's profile picture. There is no try/catch here,
        /// so save errors reach the caller.
        /// </summary>
        public async Task<ServiceResult> SetDefaultImageAsync(IUserImage userimage)
        {
            if (IsLogged)
            {
                (ParseUser.CurrentUser as User).Image = (userimage as UserImage).Image;
                await ParseUser.CurrentUser.SaveAsync();
            }
            return ServiceResult.CreateSuccess();
        }

        /// <summary>
        /// Returns up to MaxResultsInQuery users who share the point's country and locality, marked
        /// as local profiles. The guard needs a country plus a city or a locality, but the query
        /// itself compares only Country and Locality. Errors become a Fail result carrying the
        /// exception message.
        /// </summary>
        public async Task<ServiceResult<List<IUser>>> GetLocalProfilesAsync(GeoPoint point)
        {
            try
            {
                //no point, nothing to do:
                if (point == null || string.IsNullOrEmpty(point.Country) || (string.IsNullOrEmpty(point.City) && string.IsNullOrEmpty(point.Locality)))
                {
                    return ServiceResult<List<IUser>>.CreateSuccess(new List<IUser>());
                }

                var queryLocal = new ParseQuery<User>()
                    .Where(u => (u.Country == point.Country) && (u.Locality == point.Locality ));

                var totalresults = await queryLocal.CountAsync();
                // Integer division, so for 60 matching users pages is 2 and the page index is 0 or
                // 1 (skip 0 or 25). Below 25 users pages is 0, Random.Next(0) returns 0, and the
                // first page is used.
                var pages = totalresults / MaxResultsInQuery;

                var random = new Random((int)DateTime.Now.Ticks);
                var ramdomPage = random.Next(pages);
                // Flipping between ascending and descending UpdatedAt changes which users land on
                // each page, so the same page index can still show different people.
                var randomOrder = random.Next(2);
                var usersquery = randomOrder != 0
										? queryLocal.OrderByDescending(u => u.UpdatedAt)
										: queryLocal.OrderBy(u => u.UpdatedAt);

                var users = await usersquery.Skip(ramdomPage * MaxResultsInQuery).Limit(MaxResultsInQuery).FindAsync();
                // Sorting on a random key shuffles the fetched page before it is returned.
                List<IUser> listUsers = users.Cast<IUser>().OrderBy(u => random.Next(9999)).ToList();
                foreach (var parseuser in listUsers)
                {
                    parseuser.IsLocalProfile = true;
                }
                return ServiceResult<List<IUser>>.CreateSuccess(listUsers);
            }
            catch (Exception ex)
            {
                return ServiceResult<List<IUser>>.CreateFail(ex.Message);
            }
        }

        /// <summary>
        /// Returns a random page of users, excluding those who share both the point's country and
        /// locality when the point has a country and a city or locality; otherwise every user is
        /// eligible. Paging, ordering and shuffling match GetLocalProfilesAsync, but IsLocalProfile
        /// is not set here.
        /// </summary>
        public async Task<ServiceResult<List<IUser>>> GetWorldProfilesAsync(GeoPoint point)
        {
            try
            {
                var queryWorld = new ParseQuery<User>();

                if (point != null && !string.IsNullOrEmpty(point.Country))
                {
                    if (!string.IsNullOrEmpty(point.City) || !string.IsNullOrEmpty(point.Locality))
					{
                        // A user is kept when either the country or the locality differs, so only
                        // exact country-and-locality matches are excluded.
                        queryWorld = queryWorld.Where(u => ( (u.Country != point.Country) || (u.Locality != point.Locality) ));
					}
                }

                var totalresults = await queryWorld.CountAsync();
                var pages = totalresults / MaxResultsInQuery;

                var random = new Random((int)DateTime.Now.Ticks);
                var ramdomPage = random.Next(pages);
				var randomOrder = random.Next(2);
				var usersquery = randomOrder != 0
										? queryWorld.OrderByDescending(u => u.UpdatedAt)
										: queryWorld.OrderBy(u => u.UpdatedAt);

				var users = await usersquery.Skip(ramdomPage * MaxResultsInQuery).Limit(MaxResultsInQuery).FindAsync();

                return ServiceResult<List<IUser>>.CreateSuccess(users.Cast<IUser>().OrderBy(u => random.Next(9999)).ToList());
            }
            catch (Exception ex)
            {
                return ServiceResult<List<IUser>>.CreateFail(ex.Message);
            }
        }
        #endregion

        #region parse initialization
        /// <summary>
        /// Subclasses are registered before ParseClient.Initialize, so queries and saves hydrate
        /// the app's model types.
        /// </summary>
        public void InitializeParseClient()
        {
            ParseObject.RegisterSubclass<User>();
            ParseObject.RegisterSubclass<UserLocation>();
            ParseObject.RegisterSubclass<UserImage>();
            ParseObject.RegisterSubclass<Challenge>();
            ParseObject.RegisterSubclass<UserChallenge>();
            ParseObject.RegisterSubclass<ChatEnabledUser>();
            ParseObject.RegisterSubclass<ChatMessage>();
            ParseObject.RegisterSubclass<Translation>();

            ParseClient.Initialize(new ParseClient.Configuration
            {
                Server = "https://parse-server.example/1/",
                ApplicationId = "YOUR_PARSE_APPLICATION_ID",
                WindowsKey = "YOUR_PARSE_CLIENT_KEY"
            });
        }
        #endregion

        #region challenges
        /// <summary>
        /// Loads the active challenges ordered by their weight and replaces each FromLabel and
        /// ToLabel with its translation in the "Challenge" family when one exists. The first use
        /// may block while TranslationList loads. Errors, including two translations for the same
        /// term, which make SingleOrDefault throw, are reported and swallowed, so ChallengeList may
        /// be left only partly translated.
        /// </summary>
        public async Task RefreshChallengeListAsync()
        {
            try
            {
                var challengequery = new ParseQuery<Challenge>().WhereEqualTo("isActive", true).OrderBy("weight");
                var results = await challengequery.FindAsync();
                ChallengeList = results.Cast<IChallenge>().ToList();

                foreach (var challenge in ChallengeList)
                {
                    var translation = TranslationList.SingleOrDefault(x => x.Term == challenge.FromLabel && x.Family == "Challenge");
                    if (translation != null)
                        challenge.FromLabel = translation.TermTranslation;

                    translation = TranslationList.SingleOrDefault(x => x.Term == challenge.ToLabel && x.Family == "Challenge");
                    if (translation != null)
                        challenge.ToLabel = translation.TermTranslation;
                }
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
            }
        }
        #endregion
    
        #region userchallenges
        /// <summary>
        /// Returns challenges the current user sent, oldest first, from cache unless the sent-list
        /// flag is set. When nobody is logged in it succeeds with an empty list. Query errors
        /// propagate and leave the flag set, so the next call tries again.
        /// </summary>
        public async Task<ServiceResult<List<IUserChallenge>>> GetChallengeListSentByUserAsync()
        {
            if (!IsLogged)
            {
                return ServiceResult<List<IUserChallenge>>.CreateSuccess(new List<IUserChallenge>());
            }

            if (_isAnswerListReceiveNeedsRefresh)
            {
                // Including "toUser" and "challenge" fetches those objects in the same request;
                // rows where either comes back null are dropped below, so later code can
                // dereference both.
                var query = new ParseQuery<UserChallenge>()
                    .WhereEqualTo("fromUser", ParseObject.CreateWithoutData<User>(ParseUser.CurrentUser.ObjectId))
                    .OrderBy(d => d.CreatedAt)
                    .Include("toUser")
                    .Include("challenge");
                
                var result = await query.FindAsync();
                ChallengeSentList = result.Cast<IUserChallenge>()
                    .Where(c => c.ToUser != null && c.Challenge != null)
                    .ToList();

                // Labels are translated on the included challenge objects, the same way
                // RefreshChallengeListAsync does for ChallengeList.
                foreach (var challenge in ChallengeSentList)
                {
                    var translation = TranslationList.SingleOrDefault(x => x.Term == challenge.Challenge.FromLabel && x.Family == "Challenge");
                    if (translation != null)
                        challenge.Challenge.FromLabel = translation.TermTranslation;

                    translation = TranslationList.SingleOrDefault(x => x.Term == challenge.Challenge.ToLabel && x.Family == "Challenge");
                    if (translation != null)
                        challenge.Challenge.ToLabel = translation.TermTranslation;
                }

                // Cleared only after a complete fetch; StartChallengeAsync appends to this cached
                // list between refreshes.
                _isAnswerListReceiveNeedsRefresh = false;
            }

            return ServiceResult<List<IUserChallenge>>.CreateSuccess(ChallengeSentList);
        }

        /// <summary>
        /// Same scheme as the sent list, for challenges addressed to the current user, keyed on the
        /// flag named _isChallengeListReceiveNeedsRefresh, which NewChallenge pushes set.
        /// </summary>
        public async Task<ServiceResult<List<IUserChallenge>>> GetChallengeListSentToUserAsync()
        {
            if (!IsLogged || ParseUser.CurrentUser == null)
            {
                return ServiceResult<List<IUserChallenge>>.CreateSuccess(new List<IUserChallenge>());
            }

            if (_isChallengeListReceiveNeedsRefresh)
            {
                var query = new ParseQuery<UserChallenge>()
                    .WhereEqualTo("toUser", ParseObject.CreateWithoutData<User>(ParseUser.CurrentUser.ObjectId))
                    .OrderBy(d => d.CreatedAt)
                    .Include("fromUser")
                    .Include("challenge");

                var result = await query.FindAsync();
                ChallengeReceivedList = result.Cast<IUserChallenge>().Where(c => c.FromUser != null && c.Challenge != null).ToList();

                foreach (var challenge in ChallengeReceivedList)
                {
                    var translation = TranslationList.SingleOrDefault(x => x.Term == challenge.Challenge.FromLabel && x.Family == "Challenge");
                    if (translation != null)
                        challenge.Challenge.FromLabel = translation.TermTranslation;

                    translation = TranslationList.SingleOrDefault(x => x.Term == challenge.Challenge.ToLabel && x.Family == "Challenge");
                    if (translation != null)
                        challenge.Challenge.ToLabel = translation.TermTranslation;
                }

                _isChallengeListReceiveNeedsRefresh = false;
            }
               
            return ServiceResult<List<IUserChallenge>>.CreateSuccess(ChallengeReceivedList);
        }

        /// <summary>
        /// Counts received challenges not yet opened by the recipient, straight from the server
        /// without touching the cache.
        /// </summary>
        public async Task<ServiceResult<int>> CountUnreadChallengesAsync()
        {
            if (!IsLogged)
            {
                return ServiceResult<int>.CreateFail("User is not logged");
            }

            var count = await new ParseQuery<UserChallenge>().WhereEqualTo("toUser", ParseObject.CreateWithoutData<User>(ParseUser.CurrentUser.ObjectId)).WhereEqualTo("isReadByRecipient", false).CountAsync();
            return ServiceResult<int>.CreateSuccess(count);
        }

        /// <summary>
        /// Counts challenges the current user sent that already have an answer image the sender has
        /// not yet seen.
        /// </summary>
        public async Task<ServiceResult<int>> CountUnreadDetailsAsync()
        {
            if (!IsLogged)
            {
                return ServiceResult<int>.CreateFail("User is not logged");
            }

            var count = await new ParseQuery<UserChallenge>()
                .WhereEqualTo("fromUser", ParseObject.CreateWithoutData<User>(ParseUser.CurrentUser.ObjectId))
                .WhereNotEqualTo("answerImage", null)
                .WhereEqualTo("isAnswerReadBySender", false)
                .CountAsync();

            return ServiceResult<int>.CreateSuccess(count);
        }

        /// <summary>
        /// Saves a new challenge to the target user and appends it to the cached sent list, so the
        /// list is current without a refetch. The challenge's selection state is cleared once the
        /// save succeeds.
        /// </summary>
        public async Task<ServiceResult<IUserChallenge>> StartChallengeAsync(IUser targetuser, IChallenge challenge)
        {
            if (!IsLogged)
            {
                return ServiceResult<IUserChallenge>.CreateFail("User is not logged");
            }

            var userchallenge = new UserChallenge(targetuser, challenge);
            await userchallenge.SaveAsync();
            challenge.IsSelected = false;
            ChallengeSentList.Add(userchallenge);
            return ServiceResult<IUserChallenge>.CreateSuccess(userchallenge);
        }

        /// <summary>
        /// Attaches an answer image to a received challenge and saves it. With no image passed, the
        /// image stored under the "CroppedImage" key is read through the platform service and saved
        /// as a new UserImage first. Failure there returns ErrorSavingImage before anything is
        /// sent. The update goes through a pointer carrying only the challenge id and the four
        /// copied fields.
        /// </summary>
        public async Task<ServiceResult> AnswerChallengeAsync(IUserChallenge userchallenge, IUserImage userImage)
        {
            if (!IsLogged)
            {
                return ServiceResult.CreateFail("User is not logged");
            }

            var parseuserchallenge = userchallenge as UserChallenge;
            if (userImage == null)
            {
                //probably saved by the user himself
                var error = false;
                // The null, IsSuccess and Result checks here and below cover both a failed read
                // and a failed save, and either sets error.
                var imageresult = DependencyService.Get<IPlatformServices>().ImageToStream("CroppedImage");
                if (imageresult != null && imageresult.IsSuccess && imageresult.Result != null)
                {
                    var newImageResult = await SaveUserImageAsync(CurrentUser, imageresult.Result);
                    if (newImageResult != null && newImageResult.IsSuccess && newImageResult.Result != null)
                    {
                        userImage = newImageResult.Result;
                    }
                    else
                    {
                        error = true;
                    }
                }
                else
                {
                    error = true;
                }

                if (error)
                {
                    return ServiceResult.CreateFail(Resources.Strings.ErrorSavingImage);
                }
            }

            parseuserchallenge.AnswerImage = (userImage as UserImage).Image;
            var userChallenge = ParseObject.CreateWithoutData<UserChallenge>(parseuserchallenge.Id);
            userChallenge.Challenge = parseuserchallenge.Challenge;
            userChallenge.ToUser = parseuserchallenge.ToUser;
            userChallenge.FromUser = parseuserchallenge.FromUser;
            userChallenge.AnswerImage = parseuserchallenge.AnswerImage;

            await userChallenge.SaveAsync();

            //check if the challenger is not yet in the list of enabled chat users
            if (ChatUserEnabledList != null && ChatUserEnabledList.All(d => d.UserEnabled.Id != parseuserchallenge.FromUser.Id))
            {
                //see if the user answered any challenge
                var result = await GetChallengeListSentByUserAsync();
                if (result != null && result.IsSuccess && result.Result != null && result.Result.Any(d => d.ToUser != null && parseuserchallenge.FromUser != null && d.ToUser.Id == parseuserchallenge.FromUser.Id && d.IsAnswered))
                {
                    await EnableChatUserAsync(userChallenge.FromUser);
                }
            }

            return ServiceResult.CreateSuccess();
        }

        /// <summary>
        /// Saves whatever fields the caller changed on the challenge. The argument must be the
        /// UserChallenge subclass. Errors are reported and returned as a Fail with the exception
        /// message.
        /// </summary>
        public async Task<ServiceResult> UpdateChallengsAsync(IUserChallenge challenge)
        {
            try
            {
                await ((UserChallenge)challenge).SaveAsync();
                return ServiceResult.CreateSuccess();
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
                return ServiceResult.CreateFail(ex.Message);
            }
        }
        #endregion

        #region userimages
        /// <summary>
        /// Lists the current user's images that are still marked active.
        /// </summary>
        public async Task<ServiceResult<List<IUserImage>>> GetUserImagesAsync()
        {
            if (!IsLogged)
            {
                return ServiceResult<List<IUserImage>>.CreateFail("User is not logged");
            }

            var userImagequery = new ParseQuery<UserImage>()
                .WhereEqualTo("user", ParseObject.CreateWithoutData<User>(ParseUser.CurrentUser.ObjectId))
                .WhereEqualTo("isActive", true);

            var userImages = await userImagequery.FindAsync();

            return ServiceResult<List<IUserImage>>.CreateSuccess(userImages.Cast<IUserImage>().ToList());
        }

        /// <summary>
        /// Uploads the stream as a .jpg named with the user id and a local timestamp, then records
        /// it as an active UserImage of that user. There is no try/catch, so upload errors reach
        /// the caller.
        /// </summary>
        public async Task<ServiceResult<IUserImage>> SaveUserImageAsync(IUser user, Stream imagestream)
        {
            var parseUser = user as User;
            var imagefile = new ParseFile(string.Format("{0}_{1}.jpg", user.Id, DateTime.Now.ToString("yy-MM-dd-HH-mm-ss")), imagestream);
            await imagefile.SaveAsync();

            var userimage = new UserImage()
            {
                User = parseUser,
                Image = imagefile,
                IsActive = true
            };

            await userimage.SaveAsync();

            return ServiceResult<IUserImage>.CreateSuccess(userimage);
        }

        /// <summary>
        /// Saves changes made on an existing image record, such as its active state; the argument
        /// must be the UserImage subclass.
        /// </summary>
        public async Task<ServiceResult> UpdateUserImageAsync(IUserImage userimage)
        {
            await (userimage as UserImage).SaveAsync();
            return ServiceResult.CreateSuccess();
        }

        #endregion

        #region chatusers
        public async Task<ServiceResult<List<IChatEnabledUser>>> GetChatEnabledUsersAsync()
        {
            if (!IsLogged)
            {
                return ServiceResult<List<IChatEnabledUser>>.CreateFail("User is not logged");
            }

            if (_isChatUserEnabledListNeedsRefresh)
            {
                // Unlike the sent and received lists, nothing is translated here. Only active rows
                // are listed, so a removed chat user stays removed. Rows whose enabled user was not
                // included are dropped, so UserEnabled is never null below.
                var chatuserquery = new ParseQuery<ChatEnabledUser>().WhereEqualTo("user", ParseUser.CurrentUser).WhereEqualTo("isActive", true).Include("userEnabled");
                var chatusers = await chatuserquery.FindAsync();
                ChatUserEnabledList = chatusers.Where(u => u.UserEnabled != null).Cast<IChatEnabledUser>().ToList();

                // Unread messages addressed to the current user flag the matching chat users;
                // messages from users not in the list are ignored.
                var messagequery = new ParseQuery<ChatMessage>().WhereEqualTo("to", ParseUser.CurrentUser).WhereEqualTo("isRead", false).Include("from");
                var chatmessages = await messagequery.FindAsync();
                foreach (var user in chatmessages.Where(m => m.From != null))
                {
                    var chatuser = ChatUserEnabledList.FirstOrDefault(d => d.UserEnabled.Id == user.From.Id);
                    if (chatuser != null)
                    {
                        chatuser.NewMessageToRead = true;
                    }
                }
                _isChatUserEnabledListNeedsRefresh = false;
            }
            return ServiceResult<List<IChatEnabledUser>>.CreateSuccess(ChatUserEnabledList);
        }

        /// <summary>
        /// Skips users already in the chat list, which may be refetched first, so repeated calls do
        /// not create duplicate rows. Otherwise it writes two rows, one for each direction, and
        /// saves them concurrently. Only the current user's row is added to the cached list.
        /// </summary>
        public async Task<ServiceResult> EnableChatUserAsync(IUser usertoenable)
        {
            if (!IsLogged)
            {
                return ServiceResult.CreateFail("User is not logged");
            }

            var chatusers = await GetChatEnabledUsersAsync();
            if (chatusers != null && chatusers.IsSuccess && chatusers.Result != null && chatusers.Result.Any(d => d.UserEnabled.Id == usertoenable.Id))
			{
                //already enabled, do nothing
                return ServiceResult.CreateSuccess();
            }

            //make sure each user is enabled for the other one
            var enable = new ChatEnabledUser()
            {
                User = CurrentUser,
                UserEnabled = usertoenable,
                IsActive = true
            };
			var enableback = new ChatEnabledUser()
            {
                User = usertoenable,
                UserEnabled = CurrentUser,
                IsActive = true
            };

            var taskA = enable.SaveAsync();
			var taskB = enableback.SaveAsync();
            await Task.WhenAll(taskA, taskB);

            ChatUserEnabledList.Add(enable);

            return ServiceResult.CreateSuccess();
        }

        /// <summary>
        /// Saves a copy that carries the original ObjectId, so the existing row is updated to
        /// inactive rather than a new row created. Only this direction is deactivated; the other
        /// user's row is left active. The cached entry is removed by reference before the list is
        /// marked stale.
        /// </summary>
        public async Task<ServiceResult> DisableChatUserAsync(IChatEnabledUser usertodisable)
        {
            if (!IsLogged)
            {
                return ServiceResult.CreateFail("User is not logged");
            }

            var entity = usertodisable as ChatEnabledUser;
            var toupdate = new ChatEnabledUser()
            {
                IsActive = false,
                User = entity.User,
                UserEnabled = entity.UserEnabled,
                ObjectId = entity.ObjectId
            };

            await toupdate.SaveAsync();

            if (ChatUserEnabledList.Contains(usertodisable))
            {
                ChatUserEnabledList.Remove(usertodisable);
            }
            // The flag is set so the next read refetches the active rows.
            _isChatUserEnabledListNeedsRefresh = true;
            return ServiceResult.CreateSuccess();
        }

        /// <summary>
        /// Saves one message from the current user to touser and returns it.
        /// </summary>
        public async Task<ServiceResult<IChatMessage>> SendChatMessageAsync(IUser touser, string text)
        {
            if (!IsLogged)
            {
                return ServiceResult<IChatMessage>.CreateFail("User is not logged");
            }

            var newmessage = new ChatMessage(CurrentUser, touser, text);

            await newmessage.SaveAsync();
            return ServiceResult<IChatMessage>.CreateSuccess(newmessage);
        }

        /// <summary>
        /// With unreadOnly, returns every unread message sent to the current user, limited to
        /// fromuser when one is given. Otherwise it returns both directions of the conversation
        /// with fromuser, capped at MaxResultsInQuery messages.
        /// </summary>
        public async Task<ServiceResult<List<IChatMessage>>> GetNewChatMessagesAsync(IUser fromuser, bool unreadOnly = false)
        {
            if (!IsLogged)
            {
                return ServiceResult<List<IChatMessage>>.CreateFail("User is not logged");
            }
            var querytome = new ParseQuery<ChatMessage>().WhereEqualTo("to", ParseUser.CurrentUser);
            if (fromuser != null)
            {
                querytome = querytome.WhereEqualTo("from", fromuser);
            }

            var query = unreadOnly
                    ? querytome.WhereEqualTo("isRead", false)
                    : ParseQuery<ChatMessage>.Or(new[] 
                    {
                        querytome,
                        new ParseQuery<ChatMessage>().WhereEqualTo("to", fromuser).WhereEqualTo("from", ParseUser.CurrentUser)
                    }).OrderBy(d => d.CreatedAt).Limit(MaxResultsInQuery);

            // Fetching newest first lets the limit keep the latest messages; the local OrderBy
            // then puts them oldest first for display.
            var result = await query.OrderByDescending(x => x.CreatedAt).FindAsync();

            return ServiceResult<List<IChatMessage>>.CreateSuccess(result.ToList().OrderBy(x => x.CreatedAt).Cast<IChatMessage>().ToList());
        }

        /// <summary>
        /// Counts all unread messages to the current user, from any sender.
        /// </summary>
        public async Task<ServiceResult<int>> CountUnreadChatMessagesAsync()
        {
            if (!IsLogged)
            {
                return ServiceResult<int>.CreateFail("User is not logged");
            }
            var count = await new ParseQuery<ChatMessage>().WhereEqualTo("to", ParseObject.CreateWithoutData<User>(ParseUser.CurrentUser.ObjectId)).WhereEqualTo("isRead", false).CountAsync();
            return ServiceResult<int>.CreateSuccess(count);
        }
        #endregion

        #region public user pictures
        /// <summary>
        /// Collects the answer images this user sent back on challenges from the current user,
        /// fetching only the answerImage field. Each image is wrapped in an unsaved UserImage. The
        /// user's profile picture is put first unless an answer image already has the same URL. The
        /// argument must be the User subclass.
        /// </summary>
        public async Task<ServiceResult<List<IUserImage>>> GetUserAnswerImages(IUser user)
        {
            if (!IsLogged)
            {
                return ServiceResult<List<IUserImage>>.CreateFail("User is not logged");
            }

            var parseuser = user as User;
            var userImagequery = new ParseQuery<UserChallenge>()
                .WhereEqualTo("fromUser", (User)ParseUser.CurrentUser)
                .WhereEqualTo("toUser", (User)user)
                .Where(c => c.AnswerImage != null)
                .Select("answerImage");

            var userImages = await userImagequery.FindAsync();
            var userImageList = userImages.Select(d => new UserImage()
            {
                Image = d.AnswerImage
            }).Cast<IUserImage>().ToList();

            if (parseuser.Image != null && userImageList.All(d => d.Url != parseuser.Image.Url))
            {
                userImageList.Insert(0, new UserImage()
                {
                    Image = parseuser.Image
                });
            }

            return ServiceResult<List<IUserImage>>.CreateSuccess(userImageList);           
        }
        #endregion

        #region chat
        /// <summary>
        /// Batch-saves only the messages that changed, typically ones marked read, and makes no
        /// request when none did. Errors are reported, not thrown.
        /// </summary>
        public async Task SaveReadChatMessageAsync(IEnumerable<IChatMessage> messages)
        {
            try
            {
                var changedmessages = messages.Cast<ChatMessage>().Where(m => m.IsDirty);
                if (changedmessages.Any())
                {
                    await ParseObject.SaveAllAsync(changedmessages);
                }
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
            }
        }
        #endregion

        #region push notifications
        /// <summary>
        /// Subscribes this device to the channel "P" followed by the current user's object id, so
        /// for id abc the channel is "Pabc". When logged out, the channel list is emptied so
        /// user-targeted pushes stop. It fails early while the installation does not exist yet.
        /// </summary>
        public async Task<ServiceResult> UpdateInstallationAsync()
        {
            if (ParseInstallation.CurrentInstallation == null)
            {
                return ServiceResult.CreateFail("No device token yet.");
            }

            try
            {
                var installation = ParseInstallation.CurrentInstallation;
                installation.Channels = IsLogged && ParseUser.CurrentUser != null ? new string[] { "P" + ParseUser.CurrentUser.ObjectId } : new string[] { };
                await installation.SaveAsync();
                return ServiceResult.CreateSuccess();
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
                return ServiceResult.CreateFail(ex.Message);
            }
        }
        #endregion

        #region notification handling
        /// <summary>
        /// A payload with "notificationtype" marks the matching cached list stale and is broadcast
        /// as NotificationReceived, with the sender id only for new messages. A payload with only a
        /// non-empty "alert" is shown as a dialog. Values that cannot be converted are reported and
        /// dropped.
        /// </summary>
        private void OnParsePushNotificationReceived(object sender, ParsePushNotificationEventArgs e)
        {
            try
            {
                if (e.Payload.TryGetValue("notificationtype", out object notificationtypevalue))
                {
                    // The value goes through its string form and Convert.ToInt32, so both numeric
                    // and string payload values work. A number outside the enum still yields a
                    // value, which the switch ignores but which is still broadcast.
                    var notificationtype = (NotificationType)Enum.ToObject(typeof(NotificationType), Convert.ToInt32(notificationtypevalue.ToString()));
                    string senderId = null;

                    if (notificationtype == NotificationType.NewMessage && e.Payload.ContainsKey("from"))
                    {
                        senderId = Convert.ToString(e.Payload["from"]);
                    }

                    switch (notificationtype)
                    {
                        case NotificationType.NewChallenge:
                            _isChallengeListReceiveNeedsRefresh = true;
                            break;
                        case NotificationType.NewAnswer:
                            _isAnswerListReceiveNeedsRefresh = true;
                            break;
                        case NotificationType.NewChatUser:
                            _isChatUserEnabledListNeedsRefresh = true;
                            break;
                        case NotificationType.NewMessage:
                            //let the app do the work, so we don't constantly retrieve all the messages
                            break;
                    }

                    MessagingCenter.Send(App.Current, "NotificationReceived", new NotificationReceivedEventArgs(notificationtype, senderId));
                }
                else if (e.Payload.ContainsKey("alert"))
                {
                    var alert = Convert.ToString(e.Payload["alert"]);
                    if (!string.IsNullOrEmpty(alert))
                    {
                        // The returned Task is not awaited, so the handler returns while the
                        // dialog is still open.
                        App.Current.MainPage.DisplayAlert("Dorridex message", alert, "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
            }
        }
        #endregion
    }
}
