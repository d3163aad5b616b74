/*
 * Defines the result and message shapes the service exchanges with its clients.
 * ServiceResultStatus carries insRows outcomes. ResponseSaleData answers a sale upload with its
 * token, result code and echoed transaction fields. reqLINE2POS and resLINE2POS are the request
 * and reply of the POS alert call.
 */
namespace webapilib
{
    /// <summary>
    /// 服務執行結果 (ServiceStatus 0:成功 1:失敗)
    /// </summary>
    public class ServiceResultStatus
    {
        public string ServiceName { get; set; }
        /// <summary>
        /// This is empty on success and holds the innermost exception message when an insert fails.
        /// </summary>
        public string ServiceMessage { get; set; }
        public int ServiceStatus { get; set; }
    }

    /// <summary>
    /// uploadSaleData 回應
    /// </summary>
    public class ResponseSaleData
    {
        /// <summary>
        /// Token is the key by which all part rows of this upload are stored and counted.
        /// </summary>
        public string Token { get; set; }
        public string TransactionDate { get; set; }
        /// <summary>
        /// The shown tests expect 0000 for a stored upload, 9998 when one part cannot be stored and
        /// 9999 when a part is missing.
        /// </summary>
        public string ResCode { get; set; }
        public string ResMessage { get; set; }
        public TokenInfoSaleData TokenInfoSaleData { get; set; }
    }

    /// <summary>
    /// 回應交易基本資料
    /// </summary>
    public class TokenInfoSaleData
    {
        public string TransactionNo { get; set; }
        public string CompanyCode { get; set; }
        public string StoreCode { get; set; }
        public string TerminalNo { get; set; }
        public string SystemDateTime { get; set; }
        /// <summary>
        /// On a failed upload this begins with the failing operation name, as in "insCompany:".
        /// </summary>
        public string Result { get; set; }
    }

    /// <summary>
    /// POS客戶端通報請求
    /// </summary>
    public class reqLINE2POS
    {
        /// <summary>
        /// Code selects a LINE_pos definition, NO_STORE a vPOS_storedat row, and POS_ID is copied
        /// into the alert text.
        /// </summary>
        public string Code { get; set; }
        public string NO_STORE { get; set; }
        public string POS_ID { get; set; }
    }

    /// <summary>
    /// POS客戶端通報回應
    /// </summary>
    public class resLINE2POS
    {
        public string APIKey { get; set; }
        public string SecureKey { get; set; }
        /// <summary>
        /// The shown tests expect 0000 once sending is attempted, even if some recipients fail;
        /// 1007 when no recipient is registered; and 1008 when the code has no definition.
        /// </summary>
        public string returnCode { get; set; }
        public string returnDateTime { get; set; }
        public string returnMessage { get; set; }
    }
}
