/*
 * Boots the Android app. It reads a country and location from the package manifest metadata to
 * pick a configuration profile, starts App Center and Firebase, builds an Autofac container of
 * REST services, and reacts to the security manager's authentication events. Lifecycle callbacks
 * track which activity is showing and how many are started, which the login redirect and
 * foreground check rely on. Order in OnCreate matters: the configurator is set on BaseApp before
 * BaseApp.Profile is read, and the container exists before the security manager is resolved from
 * it. AppContext supplies the platform, device id and version strings.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using Android.App;
using Android.Gms.Extensions;
using Android.Gms.Iid;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.Content;
using Autofac;
using SolsaVia.Cache;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using SolsaVia.MyGolf.Mobile.UI.Login;
using SolsaVia.Ads;
using SolsaVia.Core;
using SolsaVia.Environment.Configuration;
using SolsaVia.Environment.Configuration.Profiles;
using SolsaVia.MyGolf.Mobile.Ads;
using SolsaVia.MyGolf.Mobile.Configuration;
using SolsaVia.MyGolf.Mobile.MobileAnalytics;
using SolsaVia.MyGolf.Mobile.Security;
using SolsaVia.MobileAnalytics;
using SolsaVia.Security;
using SolsaVia.Services;
using SolsaVia.Services.Rest;
using Java.Interop;
using Java.Lang;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Firebase;
using Firebase.Analytics;
using Firebase.Crashlytics;
using Firebase.Messaging;

namespace SolsaVia.MyGolf.Mobile
{
    [Application]
    public class App : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Updated on every resume. StartLoginActivity compares it with LoginActivity so it never
        /// stacks a second login screen over the current one.
        /// </summary>
        private Type _currentActivityType;
        private ISecurityManager _securityManager;
        /// <summary>
        /// Incremented on start and decremented on stop, so it stays positive while any activity is
        /// visible. For example, A starts (1), B starts (2), then A stops (1), and the app still
        /// counts as foreground.
        /// </summary>
        private int _startedActivityCount;

        /// <summary>
        /// The Android bridge uses this to wrap the Java-side instance. It does no setup; all setup
        /// happens in OnCreate.
        /// </summary>
        public App(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // The `as` cast yields null for a configurator that is not a BaseApp, and the `?.` on
            // the next call tolerates that. The profile metadata is read again inside
            // RegisterComponents.
            var current = GetAppUIConfigurator(GetCurrentProfile()) as BaseApp;
            BaseApp.SetCurrentInstance(current);

            AppCenter.Start(current?.AppCenterKey, typeof(Analytics), typeof(Crashes));

            // Attachments are built when a report is sent, so they carry whatever user and device
            // are known at that moment.
            Crashes.GetErrorAttachments = GetErrorAttachments;

            FirebaseApp.InitializeApp(Application.Context);
            var analytics = FirebaseAnalytics.GetInstance(this);
            analytics.SetAnalyticsCollectionEnabled(true);
            // BaseApp.Profile is read only after SetCurrentInstance above.
            analytics.SetUserProperty("Environment", BaseApp.Profile.Location.ToString());

            // Must run before any Resolve call below; ComponentContext is null until then.
            this.ComponentContext = this.RegisterComponents();

            _securityManager = this.ComponentContext.Resolve<ISecurityManager>();
            // Handlers are attached before Initialize, so any event Initialize raises reaches
            // them.
            _securityManager.Authenticated += OnSecurityManagerAuthenticated;
            _securityManager.Unauthenticated += OnSecurityManagerUnauthenticated;
            _securityManager.Unauthenticating += OnSecurityManagerUnauthenticating;
            _securityManager.Initialize();

            // From here on, the lifecycle methods below maintain _startedActivityCount and
            // _currentActivityType.
            this.RegisterActivityLifecycleCallbacks(this);

            // Notification channels exist only from API 26 (Android 8.0). Older versions skip this
            // block.
            if ((int) Build.VERSION.SdkInt >= 26)
            {
                var notificationManager = NotificationManager.FromContext(this);

                var channelId = GetString(Resource.String.channel_id);
                var channelName = GetString(Resource.String.channel_name);
                var notificationChannel = new NotificationChannel(channelId, channelName, NotificationImportance.Default)
                {
                    LightColor = ContextCompat.GetColor(this, Resource.Color.colorAccent)
                };
                notificationChannel.EnableLights(true);
                notificationChannel.EnableVibration(true);
                notificationManager.CreateNotificationChannel(notificationChannel);
            }
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            _currentActivityType = activity.GetType();
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            _startedActivityCount++;
        }

        public void OnActivityStopped(Activity activity)
        {
            _startedActivityCount--;
        }

        /// <summary>
        /// The lifetime scope returned by RegisterComponents; it is shared by every resolve in this
        /// class.
        /// </summary>
        internal IComponentContext ComponentContext { get; private set; }

        /// <summary>
        /// Is true while at least one activity is between its start and stop callbacks.
        /// </summary>
        internal bool IsInForeground => _startedActivityCount > 0;

        /// <summary>
        /// Every lookup is null-conditional because a crash may be reported before the container or
        /// user exists. In that case the attachment is {"UserId":null,"DeviceId":null}.
        /// </summary>
        private IEnumerable<ErrorAttachmentLog> GetErrorAttachments(ErrorReport report)
        {
            var context = this.ComponentContext?.Resolve<IAppContext>();
            var userId = _securityManager?.User?.Identity?.Name;
            var details = JsonConvert.SerializeObject(new
            {
                UserId = userId,
                DeviceId = context?.UniqueId
            });

            return new[] {ErrorAttachmentLog.AttachmentWithText(details, "user.json")};
        }

        /// <summary>
        /// Fetches the Firebase messaging token and registers it with IMessageService. As an async
        /// void handler, nothing can await it, so every failure is caught and sent to App Center
        /// instead of escaping.
        /// </summary>
        private async void OnSecurityManagerAuthenticated(object sender, EventArgs e)
        {
            try
            {
                FirebaseApp.InitializeApp(Application.Context);
                var firebaseToken = await FirebaseMessaging.Instance.GetToken().AsAsync<Java.Lang.String>();
                // A null token is reported and registration is skipped. The method returns without
                // setting Crashlytics keys.
                if (firebaseToken == null)
                {
                    Crashes.TrackError(new System.Exception($"FirebaseInstance token is null for device Id {this.ComponentContext.Resolve<IAppContext>().UniqueId}"));
                    return;
                }

                var appContext = this.ComponentContext.Resolve<IAppContext>();

                // Tags later Crashlytics reports with the signed-in user and device.
                FirebaseCrashlytics.Instance.SetCustomKey("UserId", _securityManager?.User?.Identity?.Name);
                FirebaseCrashlytics.Instance.SetCustomKey("Device Id", appContext.UniqueId);

                await this.ComponentContext.Resolve<IMessageService>().RegisterAsync(firebaseToken.ToString(), CancellationToken.None);
            }
            catch(System.Exception exception)
            {
                Crashes.TrackError(new System.Exception($"Failed to register device Id {this.ComponentContext.Resolve<IAppContext>().UniqueId} for push notifications. Error: {exception.Message}", exception));
            }
        }

        private void OnSecurityManagerUnauthenticated(object sender, EventArgs e)
        {
            // Starts login without the logout extra.
            this.StartLoginActivity(false);
        }

        private void OnSecurityManagerUnauthenticating(object sender, EventArgs e)
        {
            // Posting to the main looper runs the activity start on the UI thread, whichever
            // thread raised the event.
            new Handler(Looper.MainLooper).Post(() =>
            {
                this.StartLoginActivity(true);
            });
        }

        /// <summary>
        /// Maps the profile's country to its configurator. Any other country throws, which aborts
        /// OnCreate and app startup.
        /// </summary>
        private static IDroidConfigurator GetAppUIConfigurator(IConfigurationProfile profile)
        {
            if (profile.Country == Country.NewZealand)
                return new NewZealandApp(profile);

            if (profile.Country == Country.England)
                return new EnglandApp(profile);

            if (profile.Country == Country.Ireland)
                return new IrelandApp(profile);

            if (profile.Country == Country.Wales)
                return new WalesApp(profile);

            if (profile.Country == Country.Scotland)
                return new ScotlandApp(profile);

            throw new System.Exception("App does not have an active app configuration profile.");
        }

        private IConfigurationProfile GetCurrentProfile()
        {
            // The manifest meta-data keys are the package name plus ".country" and ".location".
            // For package "a.b", the keys are "a.b.country" and "a.b.location".
            var applicationInfo = Application.Context.PackageManager.GetApplicationInfo(this.PackageName, Android.Content.PM.PackageInfoFlags.MetaData);
            var metaData = applicationInfo.MetaData;

            return ConfigurationProfileFactory.GetProfileFor(metaData.GetString(this.PackageName + ".country").ToEnum<Country>(), metaData.GetString(this.PackageName + ".location").ToEnum<Location>());
        }

        /// <summary>
        /// This comes from the container's registration, which builds its own configurator. It is a
        /// different object from the one passed to BaseApp.SetCurrentInstance in OnCreate.
        /// </summary>
        public IDroidConfigurator DroidConfigurator => this.ComponentContext.Resolve<IDroidConfigurator>();

        /// <summary>
        /// Registers every service against one profile. Most REST services take the same four
        /// dependencies, so a new service usually needs only the named "config" dictionary and the
        /// security, context and app-context registrations below.
        /// </summary>
        private IComponentContext RegisterComponents()
        {
            var profile = GetCurrentProfile();

            var config = new Dictionary<string, string>
            {
                { "ApiHost", profile.ApiHost },
                { "ApiKey", profile.ApiKey },
                { "ThirdPartyCode", profile.ApiClientId }
            };

            var builder = new ContainerBuilder();

            // The REST services resolve this dictionary by the name "config". The three keys are
            // copied from the profile's API host, API key and client id.
            builder.RegisterInstance(config).Named<IDictionary<string, string>>("config");

            // Registered as a single instance, so the device id and version are computed once per
            // container.
            builder.Register(c => new AppContext(Application.Context))
                .As<IAppContext>()
                .SingleInstance();

            // The cache name combines app name and location, which keeps each location's cached
            // data separate.
            builder.RegisterInstance(new DataCache($"{profile.AppName}-{profile.Location}"));

            builder.Register(c => GetAppUIConfigurator(profile))
                .As<IDroidConfigurator>()
                .SingleInstance();

            // One SecurityManagerImpl object serves both interfaces. ISecurityManager and
            // ISecurityContext therefore share its state.
            builder.Register(c => new SecurityManagerImpl(Application.Context, c.Resolve<IComponentContext>()))
                .As<ISecurityManager>()
                .As<ISecurityContext>()
                .SingleInstance();

            // Unlike the others, this registration has no SingleInstance. Autofac therefore
            // creates a new authentication service on each resolve.
            builder.Register(c => new RestAuthenticationService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config")))
                .As<IAuthenticationService>();

            builder.Register(c => new RestMessageService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config")))
                .As<IMessageService>()
                .SingleInstance();

            builder.Register(c => new RestMyGolfService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config"), c.Resolve<DataCache>()))
                .As<IMyGolfService>()
                .SingleInstance();

            builder.Register(c => new RestTeeBookingService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config")))
                .As<ITeeBookingService>()
                .SingleInstance();

            builder.Register(c => new RestUserService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config")))
                .As<IUserService>()
                .SingleInstance();

            builder.Register(c => new RestCustomerSatisfactionService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config")))
                .As<ICustomerSatisfactionService>()
                .SingleInstance();

            // Ads are loaded through the single IMyGolfService registered above.
            builder.Register(c => new AdRepositoryImpl(Application.Context, c.Resolve<IMyGolfService>()))
                .As<IAdRepository>()
                .SingleInstance();

            builder.Register(c => new RestRegistrationService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config")))
                .As<IRegistrationService>()
                .SingleInstance();

            builder.Register(c => new RestScorecardService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config")))
                .As<IScorecardService>()
                .SingleInstance();

            builder.Register(c => new RestStatsService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config")))
                .As<IStatsService>()
                .SingleInstance();

            builder.Register(c => new RestCompetitionService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config")))
                .As<ICompetitionService>()
                .SingleInstance();

            builder.Register(c => new MobileAnalyticsImpl(Application.Context, c.Resolve<IComponentContext>()))
                .As<IMobileAnalytics>()
                .SingleInstance();

            builder.Register(c => new RestInteropService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config")))
                .As<IInteropService>()
                .SingleInstance();

            builder.Register(c => new RestAccountService(c.Resolve<ISecurityManager>(), c.Resolve<ISecurityContext>(), c.Resolve<IAppContext>(), c.ResolveNamed<IDictionary<string, string>>("config")))
                .As<IAccountService>()
                .SingleInstance();

            // Only the lifetime scope is kept. The built container is reachable only through it.
            return builder.Build().BeginLifetimeScope();
        }

        /// <summary>
        /// Opens the login screen on a fresh task. NewTask is required when starting from the
        /// application context, and ClearTask removes the existing back stack so the user cannot
        /// return to signed-in screens.
        /// </summary>
        private void StartLoginActivity(bool isLoggingOut)
        {
            if (_currentActivityType == typeof(LoginActivity))
                return;

            var intent = new Android.Content.Intent(this, typeof(LoginActivity))
                .SetFlags(Android.Content.ActivityFlags.NewTask | Android.Content.ActivityFlags.ClearTask);

            // This extra tells LoginActivity the redirect came from a logout rather than an
            // expired or absent session.
            if(isLoggingOut)
                intent.PutExtra("solsavia.logout", true);

            this.StartActivity(intent);
        }
    }

    /// <summary>
    /// Supplies the app name, platform, device id and version to the services that take an
    /// IAppContext.
    /// </summary>
    public class AppContext : IAppContext
    {
        private readonly Android.Content.Context _context;

        public AppContext(Android.Content.Context context)
        {
            _context = context;

            // Flags 0 requests the basic package info, which is enough for the version name and
            // code.
            var packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);

            this.Platform = $"Android {Build.VERSION.Release}";
            // The Google Play services instance id serves as the device id, both in crash reports
            // and in push registration.
            this.UniqueId = InstanceID.GetInstance(_context).Id;
            // For example, version name "2.1" and code 45 give "2.1+45".
            this.Version = $"{packageInfo.VersionName}+{packageInfo.VersionCode}";
        }

        public string Name { get; } = "MyGolf";

        public string Platform { get; }

        public string UniqueId { get; }

        public string Version { get; }
    }
}
