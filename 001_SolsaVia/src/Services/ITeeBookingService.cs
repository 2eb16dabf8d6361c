using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core.Entities;

namespace SolsaVia.Services
{
    /// <summary>
    /// Tee booking and payment services
    /// </summary>
    public interface ITeeBookingService
    {
        /// <summary>
        /// Calculate the fee for a booking
        /// </summary>
        Task<BookingFee> CalculateBookingFeeAsync(Booking booking, CancellationToken cancellationToken);

        /// <summary>
        /// Cancel an auto-booking by its identifier
        /// </summary>
        Task CancelAutoBookingAsync(int autoBookingId, CancellationToken cancellationToken);

        /// <summary>
        /// List the clubs with timeslots that are available for booking in a given time range around a specific date and geographic location
        /// </summary>
        Task<IList<ClubAvailability>> FindAvailableClubsAsync(DateTime date, double? latitude, double? longitude, SearchMode scope, CancellationToken cancellationToken);

        /// <summary>
        /// List the clubs with timeslots that are available for booking in a given time range around a specific date in a specific region
        /// </summary>
        Task<IList<ClubAvailability>> FindAvailableClubsAsync(DateTime date, int regionId, SearchMode scope, CancellationToken cancellationToken);

        /// <summary>
        /// Search for a specific club by name
        /// </summary>
        Task<IList<Club>> FindClubsAsync(string name, CancellationToken cancellationToken);

        /// <summary>
        /// Search for a list of all clubs
        /// </summary>
        Task<IList<Club>> GetAllClubsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Retrieve set of regions that are for club geo-locality
        /// </summary>
        Task<IList<Region>> GetAllRegionsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Retrieve set of regions that are only for clubs
        /// </summary>
        Task<IList<Region>> GetAllClubRegionsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Retrieve an auto-booking by its identifier
        /// </summary>
        Task<AutoBooking> GetAutoBookingAsync(int autoBookingId, CancellationToken cancellationToken);

        /// <summary>
        /// Gets a list of dates that could be booked as well as a list of suggested dates. The suggested dates are weekends that could become available depending on how many of the selected team players can also be available
        /// </summary>
        Task<(IList<BookingDateInfo> Dates, IList<SuggestedBookingDateInfo> SuggestedDates)> GetBookingDatesAsync(int? clubId, int? courseId, DateTime? startDate, DateTime? endDate, int? suggestionCount = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieve the booking and auto-booking requests including timeslot booking suggestions and auto-booking request suggestions
        /// </summary>
        Task<(IList<Booking> Bookings, IList<AutoBooking> AutoBookings, IList<BookingSuggestion> BookingSuggestions, IList<AutoBookingSuggestion> AutoBookingSuggestions)> GetBookingsAndSuggestionsAsync(int? clubId, int? suggestionCount, CancellationToken cancellationToken);

        /// <summary>
        /// Get the address or geo-location details of a specific club
        /// </summary>
        Task<ClubAddress> GetClubAddressAsync(int clubId, double? latitude, double? longitude, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieve the list of a club's golf courses and a flag whether courses can be chosen for auto-bookings at the selected club
        /// </summary>
        Task<(IList<Course> courses, bool isCourseSelectionAllowed)> GetCoursesAsync(int clubId, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieve the list of friends who have tee booking, or auto-booking, for a specific timeslot
        /// </summary>
        Task<IList<Player>> GetEligibleFriendsAsync(int timeslotId, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieve the list of friends who have tee booking, or auto-booking, for a specific timeslot
        /// </summary>
        Task<IList<Player>> GetEligibleFriendsAsync(int autoBookingId, int clubId, DateTime date, CancellationToken cancellationToken);

        /// <summary>
        /// Return the specified timeslot along with the details of the club and course it plays on.
        /// </summary>
        /// <remarks>
        /// An optional lockId can be specified to include the details of the timeslot request and payment amounts for a timeslot that is locked to the specified lockId.
        /// </remarks>
        Task<Timeslot> GetTimeslotAsync(int timeslotId, int? lockId, CancellationToken cancellationToken);

        /// <summary>
        /// Search for a specific friend by name
        /// </summary>
        /// <remarks>
        /// This method is used for the selection of friends to play in a booking for a timeslot that is locked to a lockId and is available to the Core.Protocol.
        /// The timeslot must already be locked in order to find friends for it.
        /// This method returns all members on the Core.Protocol, not just friends, if the resultCount parameter is specified and the number of results are less than the resultCount parameter
        /// </remarks>
        Task<IList<Player>> FindPlayersAsync(string name, int timeslotId, int? resultCount, CancellationToken cancellationToken);

        /// <summary>
        /// Search for a specific friend by name
        /// </summary>
        /// <remarks>
        /// This method is used to search for friends to play in an auto-booking and is available to the Core.Protocol.
        /// This method returns all members on the Core.Protocol, not just friends, if the resultCount parameter is specified and the number of results are less than the resultCount parameter
        /// </remarks>
        Task<IList<Player>> FindPlayersAsync(string name, int? autoBookingId, int clubId, DateTime date, int? resultCount, CancellationToken cancellationToken);

        /// <summary>
        /// Search for a list of timeslots around a specific date for a specific club and club's course if the club has more than one course
        /// </summary>
        Task<FindTimeSlotsResponse> FindTimeslotsAsync(int clubId, int? courseId, DateTime date, bool? friendSlotsOnly, CancellationToken cancellationToken);

        /// <summary>
        /// Search for a list of timeslots around a specific date with specific player count, special or nine-holes filtering for a specific club and club's course if the club has more than one course
        /// </summary>
        Task<FindTimeSlotsResponse> FindTimeslotsAsync(int clubId, int? courseId, DateTime date, int playerCount, bool specialsOnly, bool nineHolesOnly, CancellationToken cancellationToken);

        /// <summary>
        /// Lock a list of timeslots to a lockId and optionally specify a duration. If not lockId is provided a new unique value will be returned with the results. It is recommended to use this API that locks timeslot availability after searching for timeslots with the findTimeslots API, before and during the time a user selects a timeslot and before saving a BookingRequest.
        /// Once a timeslot is saved then it becomes unavailable for other users for a period of time and does not need to be locked.
        /// </summary>
        Task LockTimeslotsAsync(IList<int> timeslotIds, int clubId, int? lockId, int? duration, CancellationToken cancellationToken);

        /// <summary>
        /// Saves the filter parameters for automated booking requests that can be set to run on daily or weekly basis.
        /// </summary>
        Task<AutoBooking> SaveAutoBookingAsync(AutoBooking autoBooking, CancellationToken cancellationToken);

        /// <summary>
        /// Saving a booking and optionally paying for the booking with card details in the POST body.
        /// This API is suitable for clients that initiate and route transactions from their side. 
        /// If using this API, no additional transaction is initiated on this server.
        /// </summary>
        /// <param name="booking">The booking data to save.</param>
        /// <param name="useStoredPaymentCards">
        /// When true, any cards that were saved to the timeslot's lockId are used for payment.
        /// When false then no payment will be made and the card payment methods must be included in the request.
        /// Throws an exception if the lockId no longer has any saved cards.
        /// </param>
        Task<BookingState> SaveBookingAsync(Booking booking, bool useStoredPaymentCards, CancellationToken cancellationToken);

        /// <summary>
        /// Saving a booking and optionally paying for the booking through the payment URI. 
        /// The payment URI must be correctly formatted, URL encoded and signed.
        /// </summary>
        /// <param name="booking">The booking model that contains the specified timeslot.</param>
        /// <param name="paymentUri">The signed payment URI.</param>
        /// <param name="signature"></param>
        Task<BookingState> SaveBookingAsync(Booking booking, string paymentUri, string signature, CancellationToken cancellationToken);

        /// <summary>
        /// Releases a list of booking timeslots that are locked to a particular lockId
        /// </summary>
        Task UnlockTimeslotsAsync(int clubId, int? lockId, CancellationToken cancellationToken);

        /// <summary>
        /// List the clubs with unattended green fee payment facilities that are members of Core.Protocol around a specific date and geographic location.
        /// </summary>
        Task<IList<ClubAvailability>> FindUnattendedGreenFeePaymentClubs(DateTime date, double? latitude, double? longitude, CancellationToken cancellationToken);

        /// <summary>
        /// List all affiliation and non-affiliation fees that are applicable on a specified date for a specified club.
        /// The date in the response corresponds to the day of the week for the specified date.
        /// </summary>
        Task<IList<ClubFeeDetail>> GetClubFeesAsync(DateTime date, int clubId, int? courseId, int? memberId, int? nonAffiliateId, bool? isEighteenHoles, bool? showAllFees, CancellationToken cancellationToken);

        /// <summary>
        /// Calculate the money amounts for each of the players in a green-fee payment. The calculation that assigns a fee to each player is based on
        /// fee identifiers specified for each player. If the player specifies a member identifier that corresponds to a membership
        /// at the club where the green fee payment is for, then the affiliate fees are used. Otherwise the non-affiliate fee
        /// identifier is used to find non-affiliate fees at the club for the selected date in the green fee payment. The note in the
        /// response gives more information for each player money amount about the club fee type that has been used for the calculation.
        /// </summary>
        Task<CalculateGreenFeePayment> CalculatePlayerGreenFees(GreenFeePayment booking, CancellationToken cancellationToken);

        /// <summary>
        /// Saving a pre-approved green fee payment and optionally paying for the payment with card details in the POST body.
        /// </summary>
        /// <param name="greenFeePayment">The booking data to save.</param>
        /// <param name="useStoredPaymentCards">
        /// When true, any previously saved cards are used for payment.
        /// When false then no payment will be made and the card payment methods must be included in the request.
        /// Throws an exception if there are not any saved cards.
        ///</param>
        Task<GreenFeePaymentState> SaveGreenFeePaymentAsync(GreenFeePayment greenFeePayment, bool useStoredPaymentCards, CancellationToken cancellationToken);

        /// <summary>
        /// Saving a pre-approved green fee payment and optionally paying for the payment
        /// through the payment URI. The payment URI must be correctly formatted, URL encoded and signed.
        /// </summary>
        Task<GreenFeePaymentState> SaveGreenFeePaymentAsync(GreenFeePayment greenFeePayment, string paymentUri, string signature, CancellationToken cancellationToken);

        /// <summary>
        /// Returns all fee payment receipts.
        /// </summary>
        Task<IList<FeePaymentReceipt>> GetFeePaymentReceipts(DateTime date, CancellationToken cancellationToken);

        /// <summary>
        /// Returns detailed data for a specific fee payment receipt.
        /// </summary>
        Task<FeePaymentReceipt> GetFeePaymentReceiptDetails(int feePaymentId, CancellationToken cancellationToken);

        /// <summary>
        /// List the payment receipts starting from the receipt identifier in descending order to get the latest receipts (default). This method returns a tuple where the first result is the paged list of receipts and the second result is a boolean indicating whether there is a next page available.
        /// </summary>
        Task<(IList<FeePaymentReceipt> Result, bool IsMoreAvailable)> ListGreenFeePayments(int? rangeFromPaymentId, int pageSize, CancellationToken cancellationToken);
    }
}
