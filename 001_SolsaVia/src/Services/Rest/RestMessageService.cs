/*
 * Wraps the server's messages/ route: each method builds a relative path, passed with the
 * "messages/" prefix to the base constructor, and calls the inherited GetAsync, SendAsync or
 * PostAsync. Reads map either one named field or the whole JSON result to entities through
 * ToObject. RegisterAsync and UnregisterAsync both send AppContext.UniqueId, so a device
 * registered earlier is later named by the same id.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Friends;
using SolsaVia.Resources;
using SolsaVia.Security;
using Newtonsoft.Json.Linq;

namespace SolsaVia.Services.Rest
{
    /// <summary>
    /// The inbox, message settings and push registration, under the messages/ route.
    /// </summary>
    public class RestMessageService : JsonRestService, IMessageService
    {
        public RestMessageService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext, IDictionary<string, string> config)
            : base(securityManager, securityContext, appContext, config, "messages/")
        {
        }

        public async Task<IList<MessageCategoryInfo>> GetMessageCategoriesAsync(CancellationToken cancellationToken)
        {
            var result = await GetAsync("message-categories", cancellationToken);
            // A response without MessageCategories gives null, not an empty list.
            return result["MessageCategories"]?.ToObject<IList<MessageCategoryInfo>>();
        }

        /// <summary>
        /// Pages newest first: count messages after startMessageId, the pending friend requests,
        /// and whether more messages follow (the third element).
        /// </summary>
        public async Task<(IList<Message> messages, IList<FriendRequest> friendRequests, bool hasMore)> GetMessagesAsync(int? startMessageId, int count, CancellationToken cancellationToken)
        {
            // A null startMessageId passes, since the lifted comparison with null is false; it
            // asks for the first page.
            if (startMessageId < 0)
                throw new ArgumentOutOfRangeException(nameof(startMessageId), startMessageId, Strings.ArgNonNegativeNumberRequired);
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count), count, Strings.ArgNonNegativeNumberRequired);

            // With startMessageId 120 and count 20 the path is
            // list-messages?pageSize=20&rangeFromMessageId=120; with null the interpolated null
            // adds nothing, giving list-messages?pageSize=20.
            var result = await GetAsync($"list-messages?pageSize={count}{(startMessageId.HasValue ? $"&rangeFromMessageId={startMessageId}" : null)}", cancellationToken);
            var hasMore = result["HaveMoreMessages"].Value<bool>();
            // A missing Messages or FriendRequests field yields null for that element rather than
            // an empty list.
            return (result["Messages"]?.ToObject<IList<Message>>(), result["FriendRequests"]?.ToObject<IList<FriendRequest>>(), hasMore);
        }

        public async Task<int> GetUnreadMessageCountAsync(CancellationToken cancellationToken)
        {
            var result = await GetAsync("unread-message-count", cancellationToken);
            // A missing count reads as 0.
            return result["UnreadMessageCount"]?.Value<int>() ?? 0;
        }

        /// <summary>
        /// These PUT and DELETE calls send a null body; the message id, where there is one, travels
        /// only in the path.
        /// </summary>
        public Task MarkAsReadAsync(CancellationToken cancellationToken) => SendAsync(HttpMethod.Put, "mark-as-read", null, cancellationToken);

        public Task MarkAsReadAsync(int messageId, CancellationToken cancellationToken) => SendAsync(HttpMethod.Put, $"mark-as-read/{messageId}", null, cancellationToken);

        public Task MarkAsUnreadAsync(int messageId, CancellationToken cancellationToken) => SendAsync(HttpMethod.Put, $"mark-as-unread/{messageId}", null, cancellationToken);

        /// <summary>
        /// Deleting uses HTTP DELETE, while its undo is a PUT on a separate route.
        /// </summary>
        public Task MarkAsDeleted(int messageId, CancellationToken cancellationToken) => SendAsync(HttpMethod.Delete, $"mark-as-deleted/{messageId}", null, cancellationToken);

        public Task UndoMarkAsDeleted(int messageId, CancellationToken cancellationToken) => SendAsync(HttpMethod.Put, $"undo-mark-as-deleted/{messageId}", null, cancellationToken);

        /// <summary>
        /// The device is known by the app's unique id, which UnregisterAsync sends back.
        /// </summary>
        public Task RegisterAsync(string deviceToken, CancellationToken cancellationToken)
        {
            // Only null is refused; an empty token is still posted.
            if (deviceToken == null)
                throw new ArgumentNullException(nameof(deviceToken));

            return PostAsync("register", new { DeviceToken = deviceToken, Platform = AppContext.Platform, UniqueId = AppContext.UniqueId }, cancellationToken);
        }

        public Task UnregisterAsync(CancellationToken cancellationToken) => PostAsync("unregister", new { UniqueId = AppContext.UniqueId }, cancellationToken);

        /// <summary>
        /// The parameters come as enabled, then categoryId, while the body lists CategoryId first;
        /// the names, not the order, set the JSON fields.
        /// </summary>
        public Task SetMessageCategoryEnabledAsync(bool enabled, int categoryId, CancellationToken cancellationToken) =>
            SendAsync(HttpMethod.Put, "message-category-enabled", new { CategoryId = categoryId, Enabled = enabled }, cancellationToken);

        public async Task<ViewMessageDetail> GetMessageDetails(int messageId, CancellationToken cancellationToken)
        {
            var result = await GetAsync($"message-details/{messageId}", cancellationToken);
            // The whole response maps to the detail, unlike the list calls, which read one named
            // field.
            return result.ToObject<ViewMessageDetail>();
        }

        public async Task<ViewMessageDetail> GetEmailViewDetails(int emailId, int emailCode, CancellationToken cancellationToken)
        {
            // Both the email id and its code go in the path, in that order.
            var result = await GetAsync($"email-view-details/{emailId}/{emailCode}", cancellationToken);
            return result.ToObject<ViewMessageDetail>();
        }
    }
}
