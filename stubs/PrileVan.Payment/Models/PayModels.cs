// Stand-in for the ChinaUMS pay gateway client: scan-code pay, query and refund messages (members PayManager uses).
namespace PrileVan.Payment.Models
{
    public class SubmitPayInputDto
    {
        public string merchantCode { get; set; }
        public string terminalCode { get; set; }
        public int transactionAmount { get; set; }
        public string merchantOrderId { get; set; }
        public string merchantRemark { get; set; }
        public string payCode { get; set; }
        public string srcReserved { get; set; }
        public string orderDesc { get; set; }
        public string ip { get; set; }
        public string invocationMode { get; set; }
    }

    public class PayResultOutputDto
    {
        public string errCode { get; set; }
        public string errInfo { get; set; }
        public bool IsResultSuccess => errCode == "00";
    }

    public class SubmitPayOutputDto : PayResultOutputDto
    {
        public string orderId { get; set; }
        public string thirdPartyName { get; set; }
        public string thirdPartyOrderId { get; set; }
        public string thirdPartyPayInformation { get; set; }
        public string thirdPartyBuyerUserName { get; set; }
        public string thirdPartyBuyerId { get; set; }
    }

    public class QueryPayInputDto
    {
        public string merchantCode { get; set; }
        public string terminalCode { get; set; }
        public string merchantOrderId { get; set; }
        public string originalOrderId { get; set; }
    }

    public class QueryPayOutputDto : SubmitPayOutputDto
    {
        public string queryFlag { get; set; }
        public string queryResCode { get; set; }
        public string orderStatus { get; set; }
        public string merchantOrderId { get; set; }
    }

    public class RefundPayInputDto
    {
        public string merchantCode { get; set; }
        public string terminalCode { get; set; }
        public int transactionAmount { get; set; }
        public string merchantOrderId { get; set; }
        public string merchantRemark { get; set; }
        public string refundRequestId { get; set; }
        public string originalOrderId { get; set; }
        public string refundDesc { get; set; }
    }

    public class RefundPayOutputDto : PayResultOutputDto
    {
        public string orderId { get; set; }
    }
}
