/*
 * Holds one numbered line of a transaction, whose amount cannot be null.
 */
namespace SolsaVia.Core.Entities
{
    public class AccountTransactionLineDetail
    {
        public int LineNo { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public string AmountText { get; set; }
    }
}
