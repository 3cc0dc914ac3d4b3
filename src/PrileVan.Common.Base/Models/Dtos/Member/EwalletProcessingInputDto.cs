/*
 * Holds the input for one e-wallet operation: user and store IDs, business and trade references
 * with their integer type codes, the amount and remarks.
 */
namespace PrileVan.Common.Base.Models.Dtos.Member
{
    public class EwalletProcessingInputDto
    {
        public long user_id { get; set; }

        public long store_id { get; set; }

        public string biz_no { get; set; }

        public long biz_id { get; set; }

        public int biz_type { get; set; }

        public int trade_source { get; set; }

        public string trade_no { get; set; }

        public int trade_type { get; set; }

        /// <summary>
        /// A decimal keeps base-ten amounts exact, unlike double.
        /// </summary>
        public decimal pay_amount { get; set; }

        public string remarks { get; set; }
    }
}
