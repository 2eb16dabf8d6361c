using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Autofac;
using Newtonsoft.Json;
using SolsaVia.Cache;
using SolsaVia.Core.Entities;
using SolsaVia.Security;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.Security
{
    /// <summary>
    /// Signs in through IAuthenticationService, loads the user through IUserService and keeps the
    /// session (user name, access token, profile) in the identity preferences, so a restarted app
    /// resumes it.
    /// </summary>
    public class SecurityManagerImpl : SolsaVia.Security.SecurityManager
    {
        private readonly Context _context;
        private readonly IComponentContext _componentContext;

        public SecurityManagerImpl(Context context, IComponentContext componentContext)
            : base(componentContext.Resolve<DataCache>())
        {
            _context = context;
            _componentContext = componentContext;
        }

        private ISharedPreferences Preferences => _context.GetSharedPreferences(_context.GetString(Resource.String.preferences_group_identity), FileCreationMode.Private);

        private string Key(int resourceId) => _context.GetString(resourceId);

        /// <summary>
        /// Restores the stored session; the profile is the one saved at the last sign-in.
        /// </summary>
        public override void Initialize()
        {
            var preferences = Preferences;
            SetSession(preferences.GetString(Key(Resource.String.preferences_key_user_name), null), preferences.GetString(Key(Resource.String.preferences_key_access_token), null));

            var serializedProfile = preferences.GetString(Key(Resource.String.preferences_key_serialized_profile), null);
            if (serializedProfile != null && User.Identity.Name != null)
                User.Profile = JsonConvert.DeserializeObject<UserProfile>(serializedProfile);
        }

        /// <summary>
        /// Refused credentials give InvalidCredentials and a player the union refuses gives
        /// Forbidden; an unreachable service throws.
        /// </summary>
        public override async Task<LoginResult> LoginAsync(string userName, string password, CancellationToken cancellationToken)
        {
            string accessToken;
            try
            {
                accessToken = await _componentContext.Resolve<IAuthenticationService>().AuthenticateAsync(userName, password, cancellationToken);
            }
            catch (UnauthorizedAccessException)
            {
                return LoginResult.InvalidCredentials;
            }
            catch (PlayerNotAllowedException)
            {
                return LoginResult.Forbidden;
            }
            catch (ApiServiceException)
            {
                return LoginResult.ApiServiceError;
            }

            if (string.IsNullOrEmpty(accessToken))
                return LoginResult.InvalidCredentials;

            await StartSessionAsync(userName, accessToken, cancellationToken);
            return LoginResult.Success;
        }

        /// <summary>
        /// Exchanges the token held for a new one. A refused token ends the session (false); an
        /// unreachable service throws and keeps it.
        /// </summary>
        public override async Task<bool> AutoLoginAsync(CancellationToken cancellationToken)
        {
            var identity = (SolsaViaIdentity)User.Identity;
            if (identity.AccessToken == null)
                return false;

            string accessToken;
            try
            {
                accessToken = await _componentContext.Resolve<IAuthenticationService>().RenewAccessTokenAsync(identity.AccessToken.RawData, cancellationToken);
            }
            catch (UnauthorizedAccessException)
            {
                accessToken = null;
            }
            catch (ServiceException)
            {
                accessToken = null;
            }

            if (string.IsNullOrEmpty(accessToken))
            {
                EndSession();
                return false;
            }

            await StartSessionAsync(identity.Name, accessToken, cancellationToken);
            return true;
        }

        /// <summary>
        /// Revokes the token (a failure does not keep the user signed in), forgets the session and
        /// its cached data, and raises Unauthenticated.
        /// </summary>
        public override async Task LogoutAsync()
        {
            if (User.Identity.IsAuthenticated)
            {
                try
                {
                    await _componentContext.Resolve<IAuthenticationService>().RevokeAccessTokenAsync(CancellationToken.None);
                }
                catch (System.Exception exception)
                {
                    System.Diagnostics.Debug.WriteLine($"Revoking the access token failed: {exception.Message}");
                }
            }

            EndSession();
            ExpireCache();
            OnUnauthenticated();
        }

        public override bool ShowAnnouncement()
        {
            return !Preferences.GetBoolean(Key(Resource.String.preferences_key_announcement_viewed), false);
        }

        public override void ViewedAnnouncement()
        {
            Preferences.Edit().PutBoolean(Key(Resource.String.preferences_key_announcement_viewed), true).Commit();
        }

        /// <summary>
        /// Takes the new token, loads the user's profile when it is not held yet, stores the
        /// session and raises Authenticated.
        /// </summary>
        private async Task StartSessionAsync(string userName, string accessToken, CancellationToken cancellationToken)
        {
            SetSession(userName, accessToken);
            if (User.Profile == null)
                User.Profile = await _componentContext.Resolve<IUserService>().GetUserProfileAsync(accessToken, cancellationToken);

            Preferences.Edit()
                .PutString(Key(Resource.String.preferences_key_user_name), userName)
                .PutString(Key(Resource.String.preferences_key_access_token), accessToken)
                .PutString(Key(Resource.String.preferences_key_serialized_profile), JsonConvert.SerializeObject(User.Profile))
                .Commit();

            OnAuthenticated();
        }

        /// <summary>
        /// Keeps the user name (the sign-in form offers it again) and forgets token and profile.
        /// </summary>
        private void EndSession()
        {
            SetSession(User.Identity.Name, null);
            Preferences.Edit()
                .Remove(Key(Resource.String.preferences_key_access_token))
                .Remove(Key(Resource.String.preferences_key_serialized_profile))
                .Commit();
        }
    }
}
