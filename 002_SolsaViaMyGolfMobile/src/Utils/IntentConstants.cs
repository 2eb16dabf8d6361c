/*
 * Key strings, all beginning with "solsavia.", under which values are stored and read between
 * screens. Code that writes a value and code that reads it back must use the same constant,
 * because the keys are compared as exact strings. Changing a value changes the key on both sides
 * at once only when both refer to the constant.
 */
namespace SolsaVia.MyGolf.Mobile.Utils
{
    /// <summary>
    /// Internal and const, so the values are visible only inside this assembly and are compiled
    /// directly into each place that uses them.
    /// </summary>
    internal static class IntentConstants
    {
        /// <summary>
        /// Keys are case-sensitive strings; any new key needs a value that no other constant here
        /// already uses.
        /// </summary>
        internal const string ActivationCode = "solsavia.activationCode";
        internal const string Attesters = "solsavia.score.attesters";
        internal const string Booking = "solsavia.booking";
        internal const string BookingState = "solsavia.bookingState";
        /// <summary>
        /// Keys pair with what their names describe, such as a brief score, course or club, but the
        /// class itself enforces no type for the stored value.
        /// </summary>
        internal const string WHSBriefScore = "solsavia.whsBriefScore";
        internal const string Course = "solsavia.course";
        internal const string CourseId = "solsavia.courseId";
        internal const string CourseUID = "solsavia.courseUID";
        internal const string CourseInfo = "solsavia.courseInfo";
        internal const string InteropCourseName = "solsavia.interopCourseName";
        internal const string InteropCourseUID = "solsavia.interopCourseUID";
        internal const string ClubAddress = "solsavia.clubAddress";
        internal const string ClubAvailabilities = "solsavia.clubAvailabilities";
        internal const string ClubId = "solsavia.clubId";
        internal const string ClubName = "solsavia.clubName";
        internal const string ClubSearchResult = "solsavia.clubSearchResult";
        internal const string ClubSearchResultType = "solsavia.clubSearchResultType";
        internal const string CountryName = "solsavia.countryName";
        internal const string CountryCode = "solsavia.countryCode";
        internal const string InteropCountry = "solsavia.interopCountry";
        /// <summary>
        /// Keys for a competition, here and further down under CompetitionId, CompetitionRoundId
        /// and CompetitionZone, are separate strings and do not clash.
        /// </summary>
        internal const string Competition = "solsavia.competition";
        internal const string EnableCountryFilter = "solsavia.disableCountryFilter";
        internal const string DisableFriends = "solsavia.disableFriends";
        internal const string EventCheckout = "solsavia.eventCheckout";
        internal const string GroupMemberScreen = "solsavia.groupMemberScreen";
        internal const string Gender = "solsavia.gender";
        internal const string IsFriend = "solsavia.isFriend";
        /// <summary>
        /// Keys such as Launch and Logout carry only a name; what is stored under them is decided
        /// by the code that sets them.
        /// </summary>
        internal const string Launch = "solsavia.launch";
        internal const string LimitClubSearchByLocation = "solsavia.limitClubSearchByLocation";
        internal const string Location = "solsavia.location";
        internal const string IsPlayerSearch = "solsavia.isPlayerSearch";
        internal const string WebViewLoadLocalDataHtml = "solsavia.location";
        internal const string Logout = "solsavia.logout";
        internal const string Message = "solsavia.message";
        internal const string MessageId = "solsavia.messageId";
        internal const string MessageLink = "solsavia.messageLink";
        internal const string PlayerName = "solsavia.playerName";
        /// <summary>
        /// Differs from Player's key only by the plural and the capital P, so the two never read
        /// each other's value.
        /// </summary>
        internal const string Players = "solsavia.Players";
        internal const string ProfilePictureUrl = "solsavia.profilePictureUrl";
        internal const string ScoreId = "solsavia.scoreId";
        internal const string UserId = "solsavia.userId";
        internal const string FeePaymentType = "solsavia.feePaymentType";
        /// <summary>
        /// Spelled with a lower-case "fee" in its value, unlike GreenFeePayment's key; readers must
        /// use this constant, not a retyped string.
        /// </summary>
        internal const string GreenFee = "solsavia.greenfee";
        internal const string GreenFeePayment = "solsavia.greenFeePayment";
        internal const string GreenFeePaymentId = "solsavia.greenFeePaymentId";
        internal const string GreenFeePaymentState = "solsavia.greenfeepaymentState";
        /// <summary>
        /// Adds a third dotted segment under "solsavia.greenFeePayment". It is still a distinct key
        /// from GreenFeePayment, because the strings are not equal.
        /// </summary>
        internal const string GreenFeePaymentReceipt = "solsavia.greenFeePayment.receipt";
        internal const string Scorecard = "solsavia.scorecard";
        internal const string ScorecardId = "solsavia.scorecardId";
        /// <summary>
        /// Scorecard keys with a "solsavia.scorecard." prefix are grouped only by name; lookups
        /// never match on prefix.
        /// </summary>
        internal const string ScorecardIsEditMode = "solsavia.scorecard.isEditMode";
        internal const string ScoreIntentConfirmationMessage = "solsavia.scoreIntentConfirmationMessage";
        internal const string ScorecardCreateRestrictedToClubId = "solsavia.scorecard.restrictedToClubId";
        internal const string ScoreDiscrepancies = "solsavia.scoreDiscrepancies";
        internal const string HoleIndex = "solsavia.holeIndex";
        internal const string Marker = "solsavia.marker";
        /// <summary>
        /// Each NavigateTo key here is distinct, so a screen can test for the presence of one
        /// without mixing it up with another.
        /// </summary>
        internal const string NavigateToBookings = "solsavia.navigateToBookings";
        internal const string NavigateToClubs = "solsavia.navigateToClubs";
        internal const string NavigateToCreateScorecard = "solsavia.navigateToCreateScorecard";
        internal const string NavigateToMarkersOnCourseSelected = "solsavia.navigateToMarkersOnCourseSelected";
        internal const string NavigateToRoundSetup = "solsavia.navigateToRoundSetup";
        internal const string NavigateToScorecards = "solsavia.navigateToScorecards";
        internal const string NavigateToScoreEntry = "solsavia.navigateToScoreEntry";
        internal const string NavigateToScorecard = "solsavia.navigateToScorecard";
        internal const string NavigateToSubmitScores = "solsavia.navigateToSubmitScores";
        internal const string NavigateToDashboard = "solsavia.navigateToDashboard";
        internal const string Payee = "solsavia.payee";
        internal const string Player = "solsavia.player";
        /// <summary>
        /// The constant name and its key string differ in wording; code must use the constant name,
        /// and the key string only matters to what is stored.
        /// </summary>
        internal const string ScoreVerificationResponse = "solsavia.scoreVerificationSubmitted";
        internal const string Signature = "solsavia.signature";
        internal const string ScreenTitle = "solsavia.screenTitle";
        internal const string Team = "solsavia.team";
        internal const string Url = "solsavia.url";
        internal const string LogoutUrl = "solsavia.logouturl";
        internal const string UserCoordinates = "solsavia.coordinates";
        /// <summary>
        /// The stats keys share a "solsavia.stats." prefix; EditScoreHoleStatResult below uses it
        /// too, while ScoreHoleStat does not.
        /// </summary>
        internal const string StatsClubTypes = "solsavia.stats.clubTypes";
        internal const string StatsClubTypeResult = "solsavia.stats.clubTypeResult";
        internal const string ScoreHoleStat = "solsavia.scoreHoleStat";
        internal const string EditScoreHoleStatResult = "solsavia.stats.editResult";
        internal const string PlayerProfile = "solsavia.playerProfile";
        internal const string CompetitionId = "solsavia.competitionId";
        internal const string CompetitionRoundId = "solsavia.competitionRoundId";
        internal const string EventRegistrationId = "solsavia.eventRegistrationId";
        /// <summary>
        /// The longest key here; dots are ordinary characters in it and imply no nesting.
        /// </summary>
        internal const string SearchTimeSlotsFilterNumberOfPlayers = "solsavia.searchTimeSlots.filter.NumberOfPlayers";
        internal const string ClearWebCache = "solsavia.clearWebCache";
        internal const string EligiblePayees = "solsavia.eligiblePayees";
        internal const string PlayerNum = "solsavia.playerNumber";
        internal const string AutoBooking = "solsavia.autoBooking";
        internal const string Club = "solsavia.club";
        /// <summary>
        /// The key text differs from the constant name's spelling, so a value stored under a
        /// retyped "clubEvents" string would not be found.
        /// </summary>
        internal const string ClubEvents = "solsavia.clubeEvents";
        internal const string Date = "solsavia.date";
        internal const string DismissIfGuest = "solsavia.dismissIfGuest";
        internal const string IsMember = "solsavia.isMember";
        internal const string IsNineHole = "solsavia.isNineHole";
        internal const string IsSpecial = "solsavia.isSpecial";
        internal const string EmailCode = "solsavia.emailCode";
        internal const string EmailId = "solsavia.emailId";
        internal const string IsBulkEmail = "solsavia.isBulkEmail";
        /// <summary>
        /// Member-account keys use "solsavia.account.", except MemberAccount, which uses
        /// "solsavia.entities.".
        /// </summary>
        internal const string AccountTransactionId = "solsavia.account.transactionId";
        internal const string MemberAccount = "solsavia.entities.memberAccount";
        internal const string MemberAccountTopUpPrices = "solsavia.account.topupPrices";
        internal const string MemberAccountStoredPaymentCard = "solsavia.account.storedPaymentCard";
        internal const string MemberAccountTopUpState = "solsavia.account.topupState";
        internal const string TimeSlot = "solsavia.timeSlot";
        /// <summary>
        /// SearchMode is the key, while SearchModeHomeClub and SearchModeClubsNearMe are themselves
        /// dotted strings. Those two are usable as values stored under SearchMode, not only as
        /// keys.
        /// </summary>
        internal const string SearchMode = "solsavia.searchMode";
        internal const string SearchModeHomeClub = "solsavia.searchMode.homeClub";
        internal const string SearchModeClubsNearMe = "solsavia.searchMode.clubsNearMe";
        internal const string MarkerIdList = "solsavia.scorecard.markerIds";
        /// <summary>
        /// List filters use "solsavia.filter." and their chosen results use "solsavia.selected.",
        /// so a list and its selection never share a key.
        /// </summary>
        internal const string FacilityTypeListFilter = "solsavia.filter.facilityTypes";
        internal const string FacilityTypeResult = "solsavia.selected.facilityType";
        internal const string NumberOfHolesListFilter = "solsavia.filter.numOfHoles";
        internal const string NumberOfHolesResult = "solsavia.selected.numberOfHoles";
        /// <summary>
        /// Search options use "solsavia.search."; SelectedFacilityTypeId sits here, not under
        /// "solsavia.selected.".
        /// </summary>
        internal const string IncludeOffCourseFacilities = "solsavia.search.includeOffCourseFacilities";
        internal const string IsWHSRatedCourses = "solsavia.search.isWHSRatedCourses";
        internal const string SelectedFacilityTypeId = "solsavia.search.selectedFacilityTypeId";
        internal const string CompetitionZone = "solsavia.competitionZone";
        /// <summary>
        /// Uses a "solsavia.data." prefix that no other key shares.
        /// </summary>
        internal const string ForceRefresh = "solsavia.data.forceRefresh";
        /// <summary>
        /// The only key with a "solsavia.stokometer." prefix.
        /// </summary>
        internal const string SurveyScoreId = "solsavia.stokometer.surveyScoreId";
    }
}
