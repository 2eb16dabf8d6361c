namespace SolsaVia.Core.Entities
{
    /// <summary>
    /// Serialized by name: Open days take auto-bookings, Normal days list time slots.
    /// </summary>
    public enum BookingDateStatus
    {
        Normal,
        Open
    }

    /// <summary>
    /// Serialized by name.
    /// </summary>
    public enum PaymentCardType
    {
        Visa,
        MasterCard,
        AmericanExpress,
        EPS
    }

    /// <summary>
    /// Where to look for clubs with tee times; sent by name.
    /// </summary>
    public enum SearchMode
    {
        HomeClub,
        Location,
        Region
    }

    /// <summary>
    /// What opening a message does; serialized by name.
    /// </summary>
    public enum ViewMessageAction
    {
        Webpage,
        None
    }

    /// <summary>
    /// What a payment is for.
    /// </summary>
    public enum FeePaymentType
    {
        Booking,
        GreenFee,
        EventRegistration,
        ApplyAccountTopup
    }
}
