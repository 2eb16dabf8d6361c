/*
 * Green-fee operations of the tee booking REST client. They cover finding clubs that take
 * unattended green-fee payment, listing club fees, calculating, saving and confirming guest-player
 * payments, and reading payment receipts. Each method checks its arguments, builds an anonymous
 * object or JObject, serializes it with Json.NET, calls EnsureAuthorizationHeader, sends the
 * request and reads the reply through GetResult inside a using block that disposes the response.
 * Most calls POST through PostJsonContent. The paged listing instead sends a GET on Client.
 * Calculation and both save overloads share ToGreenFeePaymentEntryObjects to shape entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Resources;
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolsaVia.Security;

using System.Collections;
using System.Net.Http.Headers;

namespace SolsaVia.Services.Rest
{
    /// <summary>
    /// Implementation part 2 of RestTeeBookingService
    /// </summary>
    public partial class RestTeeBookingService
    {
        public async Task<IList<ClubAvailability>> FindUnattendedGreenFeePaymentClubs(DateTime date, double? latitude, double? longitude, CancellationToken cancellationToken)
        {
            // A JObject is used instead of an anonymous type so the UserLocation key can be left
            // out of the JSON entirely, rather than sent as null.
            var parameters = new JObject
            {
                { "Date", date }
            };
            // Both coordinates must be present. If only latitude or only longitude is given, no
            // location is sent at all.
            if (latitude != null && longitude != null)
                parameters.Add("UserLocation", new JObject
                {
                    { "Latitude", latitude.Value },
                    { "Longitude", longitude.Value }
                });

            var json = JsonConvert.SerializeObject(parameters);

            // The header is ensured before each request rather than once per instance, so every
            // call runs with the current authorization.
            await EnsureAuthorizationHeader();

            HttpResponseMessage response = await PostJsonContent("search-greenfeepaymentclubs", json, cancellationToken);
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                // A reply without a Results key makes this return null rather than an empty list,
                // so callers must handle null.
                IList<ClubAvailability> results = result["Results"]?.ToObject<IList<ClubAvailability>>();
                return results;
            }
        }

        public async Task<IList<ClubFeeDetail>> GetClubFeesAsync(DateTime date, int clubId, int? courseId, int? memberId, int? nonAffiliateId, bool? isEighteenHoles, bool? showAllFees, CancellationToken cancellationToken)
        {
            // Property names become JSON keys exactly as written, including the lower-case ones.
            // isEighteenHoles travels under the key usesatelliteclubholes, and null nullable
            // arguments are serialized as null values.
            var parameters = new
            {
                Date = date,
                ClubId = clubId,
                CourseId = courseId,
                memberId = memberId,
                nonAffiliateId = nonAffiliateId,
                usesatelliteclubholes = isEighteenHoles,
                showallfee = showAllFees
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            var response = await PostJsonContent("list-greenfees", json, cancellationToken).ConfigureAwait(false);
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                IList<ClubFeeDetail> results = result["Results"]?.ToObject<IList<ClubFeeDetail>>();
                return results;
            }
           
        }

        public async Task<CalculateGreenFeePayment> CalculatePlayerGreenFees(GreenFeePayment booking, CancellationToken cancellationToken)
        {
            // Rejects a null booking before any request is built or sent.
            if (booking == null)
                throw new ArgumentNullException("booking");

            // Only the club and the entries are sent, and the whole reply object, not a Results
            // member, is mapped to CalculateGreenFeePayment.
            var parameters = new
            {
                ClubId = booking.ClubId,               
                GuestPlayers = ToGreenFeePaymentEntryObjects(booking.Entries)
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response = await PostJsonContent("calculate-playergreenfees", json, cancellationToken);

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                var results = result.ToObject<CalculateGreenFeePayment>();
                return results;
            }
        }

        private static IEnumerable<object> ToGreenFeePaymentEntryObjects(IEnumerable<GreenFeePaymentEntry> entries)
        {
            // Null entries give null, so GuestPlayers is serialized as null. Select is lazy and
            // runs during serialization. Each entry is sent with NumOfGuests and Quantity fixed at
            // 1, and a null IsNineHole becomes false. For example, an entry with Index 2 and
            // IsNineHole null becomes PlayerNum 2, IsNineHole false.
            return entries?.Select(e => new
            {
                ChargePlayerFeeId = e.FeeId,
                IsNineHole = e.IsNineHole ?? false,
                PlayerNum = e.Index,
                NumOfGuests = 1,
                PlayerChecked = e.Booked,
                Quantity = 1,
                Amount = e.Amount,
                ClubFeeDescription = e.ClubFeeDescription
            });
        }

        /// <summary>
        /// Create a new green fee payment receipt
        /// </summary>
        public async Task<GreenFeePaymentState> SaveGreenFeePaymentAsync(GreenFeePayment greenFeePayment, bool useStoredPaymentCards, CancellationToken cancellationToken)
        {
            if (greenFeePayment == null)
                throw new ArgumentNullException("greenFeePayment");

            // DoRedirect is the inverse of useStoredPaymentCards. Paying with stored cards sends
            // false, and any other case sends true.
            var parameters = new
            {
                PaymentId = greenFeePayment.PaymentId,
                ClubId = greenFeePayment.ClubId,
                GuestPlayers = ToGreenFeePaymentEntryObjects(greenFeePayment.Entries),
                DoRedirect = !useStoredPaymentCards
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();
            
            HttpResponseMessage response = await PostJsonContent("greenfee-payments", json, cancellationToken);
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                return result.ToObject<GreenFeePaymentState>();
            }
        }
        
        /// <summary>
        /// Save a green fee payment after doing a 3D Secure payment card authentication
        /// </summary>
        public async Task<GreenFeePaymentState> SaveGreenFeePaymentAsync(GreenFeePayment greenFeePayment, string paymentUri, string signature, CancellationToken cancellationToken)
        {
            if (greenFeePayment == null)
                throw new ArgumentNullException("greenFeePayment");

            // NoCardRedirect is true when paymentUri is null or empty. Any non-empty URI from the
            // card authentication step makes it false.
            var parameters = new
            {
                NoCardRedirect = string.IsNullOrEmpty(paymentUri),
                ClubId = greenFeePayment.ClubId,
                PaymentUri = paymentUri,
                GuestPlayers = ToGreenFeePaymentEntryObjects(greenFeePayment.Entries),
                Signature = signature,
                PaymentId = greenFeePayment.PaymentId
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response = await PostJsonContent("greenfee-payments-confirm", json, cancellationToken);
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                return result.ToObject<GreenFeePaymentState>();
            }
        }

        /// <summary>
        /// Get all GreenFeePayments in a certain date for a user
        /// </summary>
        /// <param name="date"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IList<FeePaymentReceipt>> GetFeePaymentReceipts(DateTime date, CancellationToken cancellationToken)
        {
            // The date is sent under the key ByDate, and the receipts are read from Results, which
            // may be null if that key is absent.
            var parameters = new
            {
                ByDate = date
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response = await PostJsonContent("list-greenfee-payments", json, cancellationToken);
            
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                return result["Results"]?.ToObject<IList<FeePaymentReceipt>>();
            }
        }

        public async Task<(IList<FeePaymentReceipt> Result, bool IsMoreAvailable)> ListGreenFeePayments(int? rangeFromPaymentId, int pageSize, CancellationToken cancellationToken)
        {
            // A null rangeFromPaymentId passes this check, because a lifted comparison with null
            // is false. Only negative values are rejected.
            if (rangeFromPaymentId < 0)
                throw new ArgumentOutOfRangeException("rangeFromPaymentId", rangeFromPaymentId, Strings.ArgNonNegativeNumberRequired);

            // A page size of zero is allowed. Only negative sizes are rejected.
            if (pageSize < 0)
                throw new ArgumentOutOfRangeException("pageSize", pageSize, Strings.ArgNonNegativeNumberRequired);

            // With pageSize 20 and rangeFromPaymentId 57 this gives
            // "greenfee-payments?pageSize=20&rangeFromPaymentId=57". With a null range,
            // string.Format renders the null argument as empty, giving
            // "greenfee-payments?pageSize=20".
            var queryString = string.Format("greenfee-payments?pageSize={0}{1}", pageSize, rangeFromPaymentId != null ? string.Format("&rangeFromPaymentId={0}", rangeFromPaymentId) : null);

            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            // Any exception from GetAsync is passed to WrapIfNetworkException, and whatever
            // exception it returns is thrown in its place.
            try
            {
                response = await Client.GetAsync(queryString, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                var payments = result["Results"]?.ToObject<IList<FeePaymentReceipt>>();
                // Value<bool>() converts the HasMore token to a bool, which is returned with the
                // page so the caller can decide whether to ask for another.
                bool hasMore = result["HasMore"].Value<bool>();
                return (payments, hasMore);
            }
        }

        /// <summary>
        /// Return details of a receipt in a selected receipt view
        /// </summary>
        public async Task<FeePaymentReceipt> GetFeePaymentReceiptDetails(int feePaymentId, CancellationToken cancellationToken)
        {
            // Zero and negative IDs are rejected before any request is made.
            if (!(feePaymentId > 0))
                throw new ArgumentNullException("Fee Payment ID is required");

            var parameters = new
            {
                PaymentId = feePaymentId
            };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response = await PostJsonContent("greenfee-payments-details", json, cancellationToken);

            using (response)
            {
                // The whole reply, not a Results member, is mapped to a single FeePaymentReceipt.
                var result = await GetResult(response).ConfigureAwait(false);
                return result.ToObject<FeePaymentReceipt>();
            }
        }
    }
}
