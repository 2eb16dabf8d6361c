/*
 * Points a booked player's fee charge at the chosen payee. All three charge fields are cleared
 * first, then filled only when the payee key parses as an integer, which becomes ChargePlayerNum.
 */
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Environment.Configuration;
using System;
using System.Linq;

public class TeebookingHelper
{
    public static BookingEntry ResolveAndAssignPayee(Booking booking, BookingFee fee, Payee selectedPayee, int playerNo)
    {
        var booker = booking.Entries.SingleOrDefault(be => be.Index == playerNo && be.Booked);
        var payee = fee.EligiblePayees.SingleOrDefault(x => x.PayeeKey == selectedPayee.PayeeKey);
        booker.ChargePlayerNum = null;
        booker.ChargePlayerMemberId = null;
        booker.ChargePlayerNonAffiliateId = null;

        // A non-numeric payee key leaves all three charge fields null.
        if (int.TryParse(selectedPayee.PayeeKey, out var kind))
        {
            booker.ChargePlayerNum = kind;
            booker.ChargePlayerMemberId = payee.MemberId;
            booker.ChargePlayerNonAffiliateId = payee.NonAffiliateId;
        }

        return booker;
    }
}
