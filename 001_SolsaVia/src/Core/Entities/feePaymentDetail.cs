/*
 * One fee line on a payment: the fee detail id, group name, description, and an optional amount
 * and quantity.
 */
namespace SolsaVia.Core.Entities {
    public class FeePaymentDetail {
        public int ClubFeeDetailId_GreenFee { get; set; }
        public string ClubFeeGroupName { get; set; }
        public string Description { get; set; }
        public double? Amount { get; set; }
        public int? Quantity { get; set; }
    }
}
