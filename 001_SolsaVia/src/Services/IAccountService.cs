/*
 * Declares cancellable, asynchronous member-account operations. They cover looking up transactions
 * and accounts, and a top-up split into two steps. The apply step returns an
 * ApplyAccountTopUpState, and the complete step takes a payment URI and signature.
 */
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.MemberAccounts;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVia.Services
{
  public interface IAccountService
  {
    Task<AccountTransaction> GetTransaction(int id, CancellationToken cancellationToken);
    Task<IEnumerable<MemberAccount>> GetAccounts(int? clubId, CancellationToken cancellationToken);
    Task<MemberAccountTransaction> GetAccountTransaction(string acountUID, DateTime dateTime, CancellationToken cancellationToken);
    Task<ApplyAccountTopUpState> ApplyAccountTopup(string accountUID, decimal? amount, bool useStoredPaymentCards, bool saveNewCard, CancellationToken cancellationToken);
    /// <summary>
    /// This overload picks the top-up by a price id string instead of a nullable decimal amount.
    /// </summary>
    Task<ApplyAccountTopUpState> ApplyAccountTopup(string accountUID, string topupPriceId, bool useStoredPaymentCards, bool saveNewCard, CancellationToken cancellationToken);
    Task<CompleteTopupResponse> CompleteAccountTopup(string accountUID, string paymentUri, string signature, CancellationToken cancellationToken);
  }
}
