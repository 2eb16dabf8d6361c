using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Resources;
using SolsaVia.Core;
using SolsaVia.Core.Entities;

#if !__MOBILE__
using SolsaVia.Resources;
#endif

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolsaVia.Security;

namespace SolsaVia.Services.Rest
{
    // Implements instance of ITeeBookingService for Rest API
    public partial class RestTeeBookingService : RestService, ITeeBookingService
    {
        #region Protected Fields

        readonly int _guestLockId;

        #endregion
        
        #region Constructors

        public RestTeeBookingService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext, IDictionary<string, string> config)
            : base(securityManager, securityContext, appContext, config)
        {
            Client.BaseAddress = new Uri(Client.BaseAddress, "teebooking/");
            Client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            _guestLockId = new Random().Next(Int32.MinValue, -1);
        }

        #endregion
        #region Interface - ITeeBookingService

        public async Task<BookingFee> CalculateBookingFeeAsync(Booking booking, CancellationToken cancellationToken)
        {
            if (booking == null)
                throw new ArgumentNullException("booking");

            var json = JsonConvert.SerializeObject(new
            {
                ClubId = booking.ClubId,
                Players = ToEntryObjects(booking.Entries?.Where(e => e.IsEditable)),
                GuestPlayers = ToEntryObjects(booking.Entries?.Where(e => !e.IsEditable)),
                TicketId = booking.TicketId,
                SlotId = booking.TimeslotId
            });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("calculate-charges", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result.ToObject<SolsaVia.Core.Entities.BookingFee>();
                }
            }
        }

        public async Task CancelAutoBookingAsync(int autoBookingId, CancellationToken cancellationToken)
        {
            if (autoBookingId < 0)
                throw new ArgumentOutOfRangeException("autoBookingId", Strings.ArgNonNegativeNumberRequired);
            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.DeleteAsync(string.Format("autobookings/{0}", autoBookingId), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }
            using (response)
            {
                await GetResult(response).ConfigureAwait(false);
            }
        }

        public Task<IList<ClubAvailability>> FindAvailableClubsAsync(DateTime date, double? latitude, double? longitude, SearchMode mode, CancellationToken cancellationToken)
        {
            var parameters = new JObject
            {
                { "Date", date },
                { "SearchMode", Enum.GetName(typeof(SearchMode), mode) },
                { "UserLocation", (latitude == null || longitude == null) ? null : new JObject { { "Latitude", latitude.Value }, { "Longitude", longitude.Value } } }

            };
            return FindAvailableClubsByDateAndLocationAsync(parameters, cancellationToken);
        }
        
        public Task<IList<ClubAvailability>> FindAvailableClubsAsync(DateTime date, int regionId, SearchMode mode, CancellationToken cancellationToken)
        {
            if (regionId < 0)
                throw new ArgumentOutOfRangeException("regionId", Strings.ArgNonNegativeNumberRequired);

            var parameters = new JObject
            {
                { "Date", date },
                { "SearchMode", Enum.GetName(typeof(SearchMode), mode) },
                { "RegionId", regionId }
            };
            return FindAvailableClubsByDateAndLocationAsync(parameters, cancellationToken);
        }

        public async Task<IList<Club>> FindClubsAsync(string name, CancellationToken cancellationToken)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            var json = JsonConvert.SerializeObject(new
            {
                Name = name
            });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("club-name-match", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result["Clubs"]?.ToObject<IList<Club>>();
                }
            }
        }

        public async Task<IList<Player>> FindPlayersAsync(string name, int timeslotId, int? resultCount, CancellationToken cancellationToken)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (timeslotId < 0)
                throw new ArgumentOutOfRangeException("timeslotId", Strings.ArgNonNegativeNumberRequired);

            if (resultCount < 0)
                throw new ArgumentOutOfRangeException("resultCount", Strings.ArgNonNegativeNumberRequired);

            var json = JsonConvert.SerializeObject(new
            {
                LockId = 0,
                ResultCount = resultCount,
                Name = name,
                SlotId = timeslotId
            });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("search-friends-and-members", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result["Results"]?.ToObject<IList<Player>>();
                }
            }
        }

        public async Task<IList<Player>> FindPlayersAsync(string name, int? autoBookingId, int clubId, DateTime date, int? resultCount, CancellationToken cancellationToken)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (autoBookingId < 0)
                throw new ArgumentOutOfRangeException("autoBookingId", Strings.ArgNonNegativeNumberRequired);

            if (clubId < 0)
                throw new ArgumentOutOfRangeException("clubId", Strings.ArgNonNegativeNumberRequired);

            if (resultCount < 0)
                throw new ArgumentOutOfRangeException("resultCount", Strings.ArgNonNegativeNumberRequired);

            var json = JsonConvert.SerializeObject(new
            {
                AutoId = autoBookingId,
                ClubId = clubId,
                Date = date,
                ResultCount = resultCount,
                Name = name
            });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("search-friends-and-members-autobooking", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result["Results"]?.ToObject<IList<Player>>();
                }
            }
        }

        public Task<FindTimeSlotsResponse> FindTimeslotsAsync(int clubId, int? courseId, DateTime date, bool? friendSlotsOnly, CancellationToken cancellationToken)
        {
            if (clubId < 0)
                throw new ArgumentOutOfRangeException("clubId", Strings.ArgNonNegativeNumberRequired);

            if (courseId < 0)
                throw new ArgumentOutOfRangeException("courseId", Strings.ArgNonNegativeNumberRequired);

            var parameters = new
            {
                ClubId = clubId,
                CourseId = courseId,
                Date = date,
                ExcludeMemberSlots = (!friendSlotsOnly) ?? false,
                OnlyShowMemberSlots = friendSlotsOnly ?? false
            };
            return FindTimeslotsInternalAsync(parameters, cancellationToken);
        }

        /// <summary>
        /// Supports Search Tab
        /// </summary>
        public Task<FindTimeSlotsResponse> FindTimeslotsAsync(int clubId, int? courseId, DateTime date, int playerCount, bool specialsOnly, bool nineHolesOnly, CancellationToken cancellationToken)
        {
            if (clubId < 0)
                throw new ArgumentOutOfRangeException("clubId", Strings.ArgNonNegativeNumberRequired);

            if (courseId < 0)
                throw new ArgumentOutOfRangeException("courseId", Strings.ArgNonNegativeNumberRequired);

            if (playerCount < 0)
                throw new ArgumentOutOfRangeException("playerCount", Strings.ArgNonNegativeNumberRequired);

            var parameters = new
            {
                ClubId = clubId,
                CourseId = courseId,
                Date = date,
                IsNineHole = nineHolesOnly,
                NoOfPlayers = playerCount,
                SpecialsOnly = specialsOnly
            };

            return FindTimeslotsInternalAsync(parameters, cancellationToken);
        }

        public async Task<IList<Club>> GetAllClubsAsync(CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync("clubs", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                return result["Clubs"]?.ToObject<IList<Club>>();
            }
        }

        public async Task<IList<Region>> GetAllRegionsAsync(CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync("regions", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                return result["Regions"]?.ToObject<IList<Region>>();
            }
        }

        public async Task<IList<Region>> GetAllClubRegionsAsync(CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync("regions/all", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                return result["Regions"]?.ToObject<IList<Region>>();
            }
        }

        public async Task<AutoBooking> GetAutoBookingAsync(int autoBookingId, CancellationToken cancellationToken)
        {
            if (autoBookingId < 0)
                throw new ArgumentOutOfRangeException("autoBookingId", Strings.ArgNonNegativeNumberRequired);
            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync(string.Format("autobookings/{0}", autoBookingId), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                return result["AutoBooking"]?.ToObject<AutoBooking>();
            }
        }

        public async Task<(IList<BookingDateInfo> Dates, IList<SuggestedBookingDateInfo> SuggestedDates)> GetBookingDatesAsync(int? clubId, int? courseId, DateTime? startDate, DateTime? endDate, int? suggestionCount, CancellationToken cancellationToken)
        {
            if (clubId < 0)
                throw new ArgumentOutOfRangeException("clubId", Strings.ArgNonNegativeNumberRequired);

            if (courseId < 0)
                throw new ArgumentOutOfRangeException("courseId", Strings.ArgNonNegativeNumberRequired);

            if (suggestionCount < 0)
                throw new ArgumentOutOfRangeException("suggestionCount", Strings.ArgNonNegativeNumberRequired);

            var json = JsonConvert.SerializeObject(new
            {
                ClubId = clubId,
                CourseId = courseId,
                FromDate = startDate,
                RequiredSuggestionCount = suggestionCount,
                ToDate = endDate
            });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("list-future-and-suggested-dates", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    var bookingDates = result["BookingDates"]?.ToObject<IList<BookingDateInfo>>();
                    var suggestedDates = result["SuggestedDates"]?.ToObject<IList<SuggestedBookingDateInfo>>();
                    return (bookingDates, suggestedDates);
                }
            }
        }
        
        public async Task<(IList<Booking> Bookings, IList<AutoBooking> AutoBookings, IList<BookingSuggestion> BookingSuggestions, IList<AutoBookingSuggestion> AutoBookingSuggestions)> GetBookingsAndSuggestionsAsync(int? clubId, int? suggestionCount, CancellationToken cancellationToken)
        {
            if (clubId < 0)
                throw new ArgumentOutOfRangeException("clubId", Strings.ArgNonNegativeNumberRequired);

            if (suggestionCount < 0)
                throw new ArgumentOutOfRangeException("suggestionCount", Strings.ArgNonNegativeNumberRequired);

            var json = JsonConvert.SerializeObject(new { ClubId = clubId, RequiredSuggestionCount = suggestionCount });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("user-bookings-and-suggestions", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);

                    var bookings = result["Bookings"]?.ToObject<IList<Booking>>();
                    var autoBookings = result["AutoBookings"]?.ToObject<IList<AutoBooking>>();
                    var playerSuggestions = result["BookingSuggestions"]?.ToObject<IList<BookingSuggestion>>();
                    var autoSuggestions = result["AutoBookingSuggestions"]?.ToObject<IList<AutoBookingSuggestion>>();

                    // Filter bookings for only entries booked by user
                    if (bookings != null)
                        foreach (var booking in bookings)
                            booking.Entries = booking.Entries?.Where(e => e.Booked).ToList();

                    return (bookings, autoBookings, playerSuggestions, autoSuggestions);
                }
            }
        }

        public async Task<ClubAddress> GetClubAddressAsync(int clubId, double? latitude, double? longitude, CancellationToken cancellationToken)
        {
            if (clubId < 0)
                throw new ArgumentOutOfRangeException("clubId", Strings.ArgNonNegativeNumberRequired);

            var parameters = new JObject
            {
                { "ClubId", clubId }
            };
            if (latitude != null && longitude != null)
                parameters.Add("UserLocation", new JObject
                {
                    { "Latitude", latitude.Value },
                    { "Longitude", longitude.Value }
                });

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("club-address-distance", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result.ToObject<ClubAddress>();
                }
            }
        }

        public async Task<(IList<Course> courses, bool isCourseSelectionAllowed)> GetCoursesAsync(int clubId, CancellationToken cancellationToken)
        {
            if (clubId < 0)
                throw new ArgumentOutOfRangeException("clubId", Strings.ArgNonNegativeNumberRequired);

            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync(string.Format("courses/{0}", clubId), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                var courses = result["Courses"]?.ToObject<IList<Course>>();
                var isCourseSelectionAllowed = result["IsCourseSelectionAllowedForAutoBookings"].Value<bool>();
                return (courses, isCourseSelectionAllowed);
            }
        }

        public async Task<IList<Player>> GetEligibleFriendsAsync(int timeslotId, CancellationToken cancellationToken)
        {
            if (timeslotId < 0)
                throw new ArgumentOutOfRangeException("timeslotId", Strings.ArgNonNegativeNumberRequired);

            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync(string.Format("friends-eligibility?timeSlotId={0}&lockId=0", timeslotId), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                return result["Friends"]?.ToObject<IList<Player>>();
            }
        }

        public async Task<IList<Player>> GetEligibleFriendsAsync(int autoBookingId, int clubId, DateTime date, CancellationToken cancellationToken)
        {
            if (autoBookingId < 0)
                throw new ArgumentOutOfRangeException("autoBookingId", Strings.ArgNonNegativeNumberRequired);

            if (clubId < 0)
                throw new ArgumentOutOfRangeException("clubId", Strings.ArgNonNegativeNumberRequired);

            var json = JsonConvert.SerializeObject(new
            {
                AutoBookingId = autoBookingId,
                ClubId = clubId,
                Date = date
            });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("autobooking-friends", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result["Friends"]?.ToObject<IList<Player>>();
                }
            }
        }
        
        public async Task<Timeslot> GetTimeslotAsync(int timeslotId, int? lockId, CancellationToken cancellationToken)
        {
            if (timeslotId < 0)
                throw new ArgumentOutOfRangeException("timeslotId", Strings.ArgNonNegativeNumberRequired);

            var json = JsonConvert.SerializeObject(new
            {
                LockId = lockId,
                SlotId = timeslotId
            });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("load-slot-for-editing", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result?.ToObject<Timeslot>();
                }
            }
        }

        public async Task LockTimeslotsAsync(IList<int> timeslotIds, int clubId, int? lockId, int? duration, CancellationToken cancellationToken)
        {
            if (timeslotIds == null)
                throw new ArgumentNullException("timeslotIds");

            if (clubId < 0)
                throw new ArgumentOutOfRangeException("clubId", Strings.ArgNonNegativeNumberRequired);

            if (duration < 0)
                throw new ArgumentOutOfRangeException("duration", Strings.ArgNonNegativeNumberRequired);

            var json = JsonConvert.SerializeObject(new
            {
                ClubId = clubId,
                LockId = lockId ?? _guestLockId,
                LockDuration = duration,
                SlotIds = timeslotIds
            });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("lock-timeslots", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    await GetResult(response).ConfigureAwait(false);
                }
            }
        }

        public async Task<AutoBooking> SaveAutoBookingAsync(AutoBooking autoBooking, CancellationToken cancellationToken)
        {
            if (autoBooking == null)
                throw new ArgumentNullException("autoBooking");

            var json = JsonConvert.SerializeObject(new
            {
                AutoBooking = autoBooking
            });

            string requestUri = autoBooking.Id == 0 ? "autobookings" : string.Format("autobookings/{0}", autoBooking.Id);

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result?["Booking"]?.ToObject<AutoBooking>();
                }
            }
        }

        /// <summary>
        /// Save a booking, optionally paying with stored payment cards
        /// </summary>
        public async Task<BookingState> SaveBookingAsync(Booking booking, bool useStoredPaymentCards, CancellationToken cancellationToken)
        {
            if (booking == null)
                throw new ArgumentNullException("booking");

            var json = JsonConvert.SerializeObject(new
            {
                ClubId = booking.ClubId,
                Players = ToEntryObjects(booking.Entries?.Where(e => e.IsEditable)),
                GuestPlayers = ToEntryObjects(booking.Entries?.Where(e => !e.IsEditable)),
                DoRedirect = !useStoredPaymentCards,
                LockId = SecurityContext.User.Identity.IsAuthenticated ? 0 : _guestLockId,
                TicketId = booking.TicketId,
                SlotId = booking.TimeslotId
            });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("save-booking-changes", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result.ToObject<BookingState>();
                }
            }
        }

        /// <summary>
        /// Save a booking after doing a 3D Secure payment card authentication
        /// </summary>
        public async Task<BookingState> SaveBookingAsync(Booking booking, string paymentUri, string signature, CancellationToken cancellationToken)
        {
            if (booking == null)
                throw new ArgumentNullException("booking");

            var json = JsonConvert.SerializeObject(new
            {
                NoCardRedirect = string.IsNullOrEmpty(paymentUri),
                ClubId = booking.ClubId,
                PaymentUri = paymentUri,
                Players = ToEntryObjects(booking.Entries?.Where(e => e.IsEditable)),
                GuestPlayers = ToEntryObjects(booking.Entries?.Where(e => !e.IsEditable)),
                LockId = SecurityContext.User.Identity.IsAuthenticated ? 0 : _guestLockId,
                Signature = signature,
                TicketId = booking.TicketId,
                SlotId = booking.TimeslotId
            });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("save-booking-changes-confirm", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result.ToObject<BookingState>();
                }
            }
        }

        public async Task UnlockTimeslotsAsync(int clubId, int? lockId, CancellationToken cancellationToken)
        {
            if (clubId < 0)
                throw new ArgumentOutOfRangeException("clubId", Strings.ArgNonNegativeNumberRequired);

            var json = JsonConvert.SerializeObject(new
            {
                ClubId = clubId,
                LockId = lockId ?? _guestLockId,
            });

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("release-all-timeslot-locks", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    await GetResult(response).ConfigureAwait(false);
                }
            }
        }
                
        #endregion
        #region Private Methods
       
        private async Task<(IList<Timeslot> timeslots, bool canCreateAutoBooking)> FindTimeslotsAsync(object parameters, CancellationToken cancellationToken)
        {
            var response = await FindTimeslotsInternalAsync(parameters, cancellationToken);
            return (response.Slots, response.CanCreateAutoBooking);
        }

        private async Task<FindTimeSlotsResponse> FindTimeslotsInternalAsync(object parameters, CancellationToken cancellationToken)
        {
            var json = JsonConvert.SerializeObject(parameters);
            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("search-slots", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);

                    FindTimeSlotsResponse findTimeSlotsResponse = JsonConvert.DeserializeObject<FindTimeSlotsResponse>(result.ToString());

                    return findTimeSlotsResponse;
                }
            }
        }

        private async Task<IList<ClubAvailability>> FindAvailableClubsByDateAndLocationAsync(JObject parameters, CancellationToken cancellationToken)
        {
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("search-location", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result["Results"]?.ToObject<IList<ClubAvailability>>();
                }
            }
        }

        private static IEnumerable<object> ToEntryObjects(IEnumerable<BookingEntry> entries)
        {
            return entries?.Select(e => new
            {
                ChargePlayerPhoneNumber = e.PlayerPhoneNumber,
                ChargePlayerEmail = e.PlayerEmail,
                ChargePlayerFirstName = e.PlayerFirstName,
                ChargePlayerGender = Enum.GetName(typeof(Gender), e.PlayerGender),
                ChargePlayerHandicapIndex = e.PlayerHandicapIndex,
                ChargePlayerLastName = e.PlayerLastName,
                IsNineHole = e.IsNineHole ?? false,
                Name = !e.Id.HasValue ? "Book" : (e.Booked ? "Update" : "Cancel"),
                ChargePlayerId = e.PlayerId == 0 ? (int?)null : e.PlayerId,
                PlayerNum = e.Index,
                PlayerChecked = e.Booked,
                OccupiedSlotId = e.Id,
                ChargePlayerNumber = e.ChargePlayerNum,
                ChargePlayerMemberId = e.ChargePlayerMemberId,
                ChargePlayerNonAffliateId = e.ChargePlayerNonAffiliateId,              
                TicketId = e.TicketId
            });
        }
        #endregion
    }
}
