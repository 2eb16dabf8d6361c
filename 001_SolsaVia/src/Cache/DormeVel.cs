/*
 * Declares shared contracts and enumerations across several namespaces: a string key-value cache,
 * app identity details, the shape of a booking suggestion, UI configuration, and a notification
 * manager with asynchronous device-token registration. Of the enums, only Gender carries a JSON
 * converter attribute.
 */
using SolsaVia.Cache;
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Friends;
using SolsaVia.Environment.Configuration;
using SolsaVia.Notifications;
using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Threading.Tasks;

namespace SolsaVia.Cache
{
	public interface ICacheService
	{
		void Put(string key, string value);
		string Get(string key);
		void Delete(string key);
	}
}

namespace SolsaVia.Core
{
	public interface IAppContext
	{
		string Name { get; }

		string Platform { get; }

		string UniqueId { get; }

		string Version { get; }
	}
}

namespace SolsaVia.Core.Entities
{
	/// <summary>
	/// With StringEnumConverter, Json.NET writes Gender values by member name, such as "Female",
	/// rather than as numbers, so renaming a member changes the serialized text.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum Gender
	{
		/// <summary>
		/// Unknown is the first member, so it is the value 0 and default(Gender).
		/// </summary>
		Unknown,
		Male,
		Female,
		Both
	}
	public interface IBookingSuggestion
	{
		Club Club { get; set; }
		Course Course { get; set; }
		int MaxPlayerCount { get; set; }
	}

	public enum LengthUnit
	{
		Meters,

		Yards
	}
}

namespace SolsaVia.Core.Entities.Friends
{
	public enum FriendRequestAction
	{
		Accept,
		Ignore,
		Cancel
	}
	public enum StatusCode
	{
		Friend,
		NotFriend,
		FriendRequestSent,
		WaitingConfirmation,
		Blocked,
		Unblocked

	}
}

namespace SolsaVia.Environment.Configuration
{
	public interface IUIConfigurator
	{
		string AppStoreLink { get; }
		IConfigurationProfile Profile { get; }
	}
}

namespace SolsaVia.Notifications
{
	public interface INotificationManager
	{
		void Notify(IDictionary notification);

		event EventHandler<NotificationReceivedEventArgs> NotificationReceived;

		Task RegisterForNotificationsAsync(string deviceToken);

		Task UnregisterForNotificationsAsync();
	}
}
