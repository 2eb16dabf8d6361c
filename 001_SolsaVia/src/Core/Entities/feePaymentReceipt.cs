/*
 * Receipt for an unattended fee payment: club, card type, optional paid date, status, amount,
 * transaction fee, the fee lines and a digital scorecard activation code.
 */
using System;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities {
    public class FeePaymentReceipt {
        public int UnattendedFeePaymentId { get; set; }
        public int ClubId { get; set; }
        public string ClubName { get; set; }
        public string CardType { get; set; }
        public DateTime? PaidDate { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Amount is a double and TransactionFee is a decimal, so adding them together needs an
        /// explicit conversion.
        /// </summary>
        public double? Amount { get; set; }
        public decimal? TransactionFee { get; set; }
        public string DigitalScorecardActivationCode { get; set; }
        public IList<FeePaymentDetail> Fees { get; set; }
    }
}
