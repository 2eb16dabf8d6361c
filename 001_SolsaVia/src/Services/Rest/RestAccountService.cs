/*
 * Calls the account service for member accounts, transactions and top-ups. Each call goes through
 * the shared GetAsync or PostAsync helpers, and the returned JSON object is converted into the
 * matching entity. Reads use GET with the values in the path or query string. The other calls POST
 * an anonymous object serialized as the JSON body. The two public ApplyAccountTopup overloads
 * differ only in sending Amount or TopupPriceId, and both lead into one private method.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.MemberAccounts;
using SolsaVia.Security;

namespace SolsaVia.Services.Rest
{
    /// <summary>
    /// Member accounts at clubs, their transactions and the two-step top-up, under the account/ route.
    /// </summary>
    public class RestAccountService : JsonRestService, IAccountService
    {
        public RestAccountService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext, IDictionary<string, string> config)
            : base(securityManager, securityContext, appContext, config, "account/")
        {
        }

        public async Task<AccountTransaction> GetTransaction(int id, CancellationToken cancellationToken)
        {
            // The id is placed in the path, for example 42 gives "transaction/42" under the
            // account route.
            var result = await GetAsync($"transaction/{id}", cancellationToken);
            return result.ToObject<AccountTransaction>();
        }

        public async Task<IEnumerable<MemberAccount>> GetAccounts(int? clubId, CancellationToken cancellationToken)
        {
            // With clubId 12 the path is "accounts?clubId=12"; when clubId is null the
            // interpolated null adds nothing and the path is just "accounts".
            var result = await GetAsync($"accounts{(clubId.HasValue ? $"?clubId={clubId}" : null)}", cancellationToken);
            // A reply without an Accounts property yields null, not an empty list.
            return result["Accounts"]?.ToObject<IList<MemberAccount>>();
        }

        public async Task<MemberAccountTransaction> GetAccountTransaction(string acountUID, DateTime dateTime, CancellationToken cancellationToken)
        {
            // The DateTime goes out through Json.NET's default date serialization.
            var result = await PostAsync("account-transaction", new { AccountUID = acountUID, Date = dateTime }, cancellationToken);
            return result.ToObject<MemberAccountTransaction>();
        }

        public Task<ApplyAccountTopUpState> ApplyAccountTopup(string accountUID, decimal? amount, bool useStoredPaymentCards, bool saveNewCard, CancellationToken cancellationToken) =>
            ApplyAccountTopup(new { AccountUID = accountUID, Amount = amount, UseStoredCard = useStoredPaymentCards, SaveNewCard = saveNewCard }, cancellationToken);

        public Task<ApplyAccountTopUpState> ApplyAccountTopup(string accountUID, string topupPriceId, bool useStoredPaymentCards, bool saveNewCard, CancellationToken cancellationToken) =>
            ApplyAccountTopup(new { AccountUID = accountUID, TopupPriceId = topupPriceId, UseStoredCard = useStoredPaymentCards, SaveNewCard = saveNewCard }, cancellationToken);

        /// <summary>
        /// Like SaveBookingAsync(paymentUri, signature): no payment address means the stored card pays.
        /// </summary>
        public async Task<CompleteTopupResponse> CompleteAccountTopup(string accountUID, string paymentUri, string signature, CancellationToken cancellationToken)
        {
            // NoCardRedirect is true when paymentUri is null or empty; the address and signature
            // are still sent as given.
            var result = await PostAsync("complete-account-topup", new { NoCardRedirect = string.IsNullOrEmpty(paymentUri), AccountUID = accountUID, PaymentUri = paymentUri, Signature = signature }, cancellationToken);
            return result.ToObject<CompleteTopupResponse>();
        }

        /// <summary>
        /// The anonymous objects' property names become the JSON field names, so renaming them
        /// changes the request the service receives.
        /// </summary>
        private async Task<ApplyAccountTopUpState> ApplyAccountTopup(object parameters, CancellationToken cancellationToken)
        {
            var result = await PostAsync("apply-account-topup", parameters, cancellationToken);
            return result.ToObject<ApplyAccountTopUpState>();
        }
    }
}
