/*
 * Declares asynchronous messaging calls for message categories and their enabling, paged messages
 * with friend requests, and unread counts. It also covers read, unread and deleted marks, device
 * registration, and message or email detail views. The mark, delete and detail calls default their
 * CancellationToken, so callers may omit it.
 */
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Friends;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVia.Services
{
  public interface IMessageService
  {
    Task<IList<MessageCategoryInfo>> GetMessageCategoriesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Pages from startMessageId, null meaning the start; hasMore tells the caller that more
    /// messages follow this page.
    /// </summary>
    Task<(IList<Message> messages, IList<FriendRequest> friendRequests, bool hasMore)> GetMessagesAsync(int? startMessageId, int count, CancellationToken cancellationToken);

    Task<int> GetUnreadMessageCountAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Takes no message id, unlike the overload below that marks a single message.
    /// </summary>
    Task MarkAsReadAsync(CancellationToken cancellationToken = default);

    Task MarkAsReadAsync(int messageId, CancellationToken cancellationToken = default);

    Task MarkAsUnreadAsync(int messageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// RegisterAsync takes a device token, while UnregisterAsync takes none.
    /// </summary>
    Task RegisterAsync(string deviceToken, CancellationToken cancellationToken);

    Task SetMessageCategoryEnabledAsync(bool enabled, int categoryId, CancellationToken cancellationToken);

    Task UnregisterAsync(CancellationToken cancellationToken);
    Task MarkAsDeleted(int messageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Paired with MarkAsDeleted and takes the same message id.
    /// </summary>
    Task UndoMarkAsDeleted(int messageId, CancellationToken cancellationToken = default);

    Task<ViewMessageDetail> GetMessageDetails(int messageId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike GetMessageDetails, this keys the view by an email id plus an email code.
    /// </summary>
    Task<ViewMessageDetail> GetEmailViewDetails(int emailId, int emailCode, CancellationToken cancellationToken);
  }
}
