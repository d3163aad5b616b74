/*
 * Exposes a per-call WCF REST service with three groups of POST endpoints. uploadSaleData takes an
 * XML sales transaction and copies each section into NEWPMSlib row objects that share one fresh
 * token. It inserts them through mainfunc and deletes everything under that token if any insert
 * fails or throws. insTransactionDatalog and qryTransactionDatalog write and look up a conversion
 * log record through mainfunc. JsonUpdateLINE2POS resolves a client ID from configuration, loads
 * that client's LINE Notify tokens and message definition from the NEWPMS database, and posts a
 * text notice to each token through Notification and HttpPost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Security;
using System.IO;

namespace WcfRestService
{
    // 注意: 您可以使用 [重構] 功能表上的 [重新命名] 命令，同時變更程式碼、svc 和組態檔中的類別名稱 "Service1"。
    // 注意: 如果您想要啟動 WCF 測試用戶端來測試此服務，請在 [方案總管] 中選取 Service1 或 Service1.svc，然後再啟動偵錯程式。
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerCall)]
    [System.ServiceModel.ServiceContract]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Service1
    {
        #region "常數"
        /// <summary>
        /// Status codes used by every method. They are compared against ServiceStatus fields and
        /// against the int results of mainfunc calls, so 0 means success and 1 means failure
        /// throughout this class.
        /// </summary>
        private const int CONST_SUCCEED = 0;    // 成功
        private const int CONST_FAILURE = 1;    // 失敗
        #endregion

        #region "共用函數區"
        /// <summary>
        /// Turns a possibly null value into a trimmed string. Null yields an empty string, and
        /// anything else goes through ToString and then Trim, so a padded column value such as "
        /// 001 " becomes "001".
        /// </summary>
        public string ISDBNULLT(object oData)
        {
            String sData;

            if (oData == null) return "";
            else
            {
                // DBNull.Value converts to an empty string through ToString, so database nulls
                // also come out empty.
                sData = oData.ToString();
                sData = sData.Trim();
                return sData;
            }
        }

        /// <summary>
        /// XmlSerialize
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string xmlSerialize(object o)
        {
            // Serializes any object as XML using its runtime type. A null argument throws at
            // GetType before anything is written.
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            string result = "";

            using (MemoryStream memoryStream = new MemoryStream())
            {
                TextWriter tw = new StreamWriter(memoryStream, Encoding.UTF8);
                // Registering the empty prefix with an empty namespace stops the serializer from
                // adding its default xsi and xsd namespace declarations to the root element.
                XmlSerializerNamespaces xn = new XmlSerializerNamespaces();
                xn.Add("", "");
                serializer.Serialize(tw, o, xn);
                // Rewinding to the start lets the whole buffer written by the serializer be read
                // back and decoded as UTF-8.
                memoryStream.Position = 0;
                Byte[] byteArray = new Byte[memoryStream.Length];
                memoryStream.Read(byteArray, 0, byteArray.Length);
                result = Encoding.UTF8.GetString(byteArray);
            }

            return result;
        }

        /// <summary>
        /// 執行http post
        /// </summary>
        /// <param name="url"></param>
        /// <param name="paramName"></param>
        /// <param name="paramVal"></param>
        /// <returns></returns>
        private static Int32 HttpPost(string url, string[] paramName, string[] paramVal, ref String resCode, String Authorization)
        {
            // Sends a form-encoded POST and reports the outcome through both the return value and
            // resCode. On success resCode holds the raw response body and CONST_SUCCEED is
            // returned. On any exception resCode holds the exception text and CONST_FAILURE is
            // returned, so callers must check the return value before treating resCode as a reply.
            // paramName and paramVal are parallel arrays, and a shorter paramVal throws inside the
            // try and comes back as a failure.
            HttpWebRequest httpReq;
            WebHeaderCollection header;
            StringBuilder buffer;
            byte[] data;
            try
            {
                httpReq = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                // Attaches the credentials of the current security context in case the endpoint
                // challenges for them.
                httpReq.Credentials = CredentialCache.DefaultCredentials;
                //Add Header Authorization
                header = httpReq.Headers;
                // An empty Authorization string adds no header. A null one throws on Length and is
                // reported as a failure by the catch.
                if (Authorization.Length > 0) header.Add("Authorization", Authorization);
                httpReq.Method = "POST";
                httpReq.ContentType = "application/x-www-form-urlencoded";
                buffer = new StringBuilder();
                // Builds name=value pairs with only the values URL-encoded, each pair followed by
                // '&'. For example, the single pair message with value "a b" yields the body
                // message=a+b&.
                for (int i = 0; i < paramName.Length; i++)
                {
                    buffer.Append(paramName[i]);
                    buffer.Append('=');
                    buffer.Append(HttpUtility.UrlEncode(paramVal[i]));
                    buffer.Append('&');
                }
                // ContentLength must be the byte count of the body, not its character count, so it
                // is taken from the encoded array.
                data = Encoding.UTF8.GetBytes(buffer.ToString());
                httpReq.ContentLength = data.Length;
                using (Stream stream = httpReq.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                // GetResponse throws a WebException for non-success HTTP statuses, so only
                // successful replies reach the body read. Error statuses end up in the catch, with
                // the exception text as resCode.
                using (var response = httpReq.GetResponse() as HttpWebResponse)
                {
                    System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream());
                    resCode = sr.ReadToEnd();
                }
                return CONST_SUCCEED;
            }
            catch (Exception exp)
            {
                resCode = exp.ToString();
                return CONST_FAILURE;
            }
        }

        /// <summary>
        /// 傳送GetNotify
        /// </summary>
        /// <param name="access_token"></param>
        /// <param name="sendmessage"></param>
        /// <returns></returns>
        private String Notification(String access_token, String sendmessage)
        {
            // Posts one message with a bearer token and turns the outcome into an error string. An
            // empty string means the JSON reply had status 200. A "1." prefix means the call went
            // through but the reply status was something else. A "2." prefix means HttpPost failed
            // and carries its exception text.
            String resCode = String.Empty;          //Post後回應的內容
            String token = String.Empty;            //Post的AccessToken編碼
            String status = String.Empty;           //Post後回應的狀態
            String message = String.Empty;          //Post後回應的訊息
            String reMessage = String.Empty;        //Post失敗的訊息可能
            String[] paramName = { "message" };     //Post的參數名稱
            String[] paramVal = { sendmessage };    //Post的參數內容

            // For example, access token abc becomes the header value "Bearer abc".
            token = String.Format("Bearer {0}", access_token);
            // The endpoint URL comes from the LineNotifyApi app setting. If the key is missing,
            // new Uri(null) throws inside HttpPost, and that surfaces here as a "2." error.
            if (HttpPost(System.Web.Configuration.WebConfigurationManager.AppSettings["LineNotifyApi"], paramName, paramVal, ref resCode, token) == CONST_SUCCEED)
            {
                // Parse throws if the reply body is not a JSON object, and that exception is not
                // caught in this method. The reply's top-level properties are flattened into two
                // parallel arrays, names and string values, in the same order.
                JObject jObject = JObject.Parse(resCode);
                String[] key = jObject.Properties().Select(item => item.Name).ToArray();
                String[] value = jObject.Properties().Select(item => item.Value.ToString()).ToArray();

                if (value != null)
                {
                    // Picks out the status and message properties. A reply without status leaves
                    // status empty, which falls into the non-200 branch below.
                    for (int i = 0; i < key.Length; i++)
                    {
                        String _key = key[i];
                        String _value = value[i];
                        if (_key.Equals("status")) status = _value;
                        if (_key.Equals("message")) message = _value;
                    }
                }

                // A numeric 200 and a string "200" both give "200" through ToString, so either
                // JSON form counts as success.
                if (status.Equals("200"))
                {
                    reMessage = "";
                }
                else
                {
                    reMessage = String.Format("1.notify錯誤。{0}：{1}", status, message);
                }
            }
            else
            {
                // HTTP error statuses also arrive here, because HttpPost reports them as
                // exceptions, so no reply parsing is attempted for them.
                reMessage = String.Format("2.notify錯誤。{0}", resCode);
            }
            return reMessage;
        }

        #endregion

        #region "企業與POS服務"

        /// <summary>
        /// Stores one POS sale as a set of rows that all share a freshly generated Token. Sales
        /// header, line items, tax, payment, transaction header and company tax ID are inserted in
        /// that order through one mainfunc instance, and each insert runs even if an earlier one
        /// failed. Any failure or exception then calls FTU_delTransactionData with the token, so
        /// none of this request's rows are kept. The response echoes the transaction header
        /// identifiers and reports 0000, 9998 (an insert failed, details in
        /// TokenInfoSaleData.Result) or 9999 (an exception, with its message).
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "uploadSaleData")]
        public webapilib.ResponseSaleData uploadSaleData(NEWPMSlib.TranDataSet req)
        {
            webapilib.ServiceResultStatus status = new webapilib.ServiceResultStatus()
            {
                ServiceName = "uploadSaleData",
                ServiceMessage = "",
                ServiceStatus = CONST_SUCCEED
            };

            //建置回應
            webapilib.ResponseSaleData _result = new webapilib.ResponseSaleData();
            try
            {
                // The token is generated before any insert, so every row written below, and the
                // cleanup on failure, can be keyed by it.
                _result.Token = System.Guid.NewGuid().ToString("D");
                // Seconds are always written as 00. A call at 14:05:37 gets the time part
                // "14:05:00".
                _result.TransactionDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                // Success values are set up front and are overwritten only by the failure branch
                // or the catch.
                _result.ResCode = "0000";
                _result.ResMessage = "成功";
                //回應交易基本資料
                _result.TokenInfoSaleData = new webapilib.TokenInfoSaleData();
                // These reads dereference req.TransactionHeader. A request without it throws here
                // and is answered with 9999 by the catch.
                _result.TokenInfoSaleData.TransactionNo = req.TransactionHeader.TransactionNo;
                _result.TokenInfoSaleData.CompanyCode = req.TransactionHeader.CompanyCode;
                _result.TokenInfoSaleData.StoreCode = req.TransactionHeader.StoreCode;
                _result.TokenInfoSaleData.TerminalNo = req.TransactionHeader.TerminalNo;
                _result.TokenInfoSaleData.SystemDateTime = req.TransactionHeader.SystemDateTime;
                _result.TokenInfoSaleData.Result = "";

                //建置Class新增306系列交易資料
                NEWPMSlib.mainfunc m = new NEWPMSlib.mainfunc();
                // Collects the outcome of all inserts. It only ever moves from success to failure,
                // so one failed section fails the whole upload.
                int intSucceed = CONST_SUCCEED;

                //新增交易-銷售表頭 (WcfFTU_SalesHeader)
                webapilib.ServiceResultStatus statusSalesHeader = new webapilib.ServiceResultStatus() { ServiceName = "", ServiceMessage = "", ServiceStatus = CONST_SUCCEED };
                // Each row gets its own MsgId GUID while sharing the request-level Token. The
                // remaining fields are copied one to one from the request's SalesHeader.
                NEWPMSlib.WcfFTU_SalesHeader _dtSalesHeader = new NEWPMSlib.WcfFTU_SalesHeader();
                _dtSalesHeader.MsgId = System.Guid.NewGuid().ToString("D");
                _dtSalesHeader.Token = _result.Token;
                _dtSalesHeader.TransactionNo = req.SalesHeader.TransactionNo;
                _dtSalesHeader.ReferenceDateTime = req.SalesHeader.ReferenceDateTime;
                _dtSalesHeader.TotalAmount = req.SalesHeader.TotalAmount;
                _dtSalesHeader.TotalAmountWithTaxes = req.SalesHeader.TotalAmountWithTaxes;
                _dtSalesHeader.TotalAmountWithNoTaxes = req.SalesHeader.TotalAmountWithNoTaxes;
                _dtSalesHeader.TotalAmountForNonCountForSales = req.SalesHeader.TotalAmountForNonCountForSales;
                _dtSalesHeader.TaxesAmount = req.SalesHeader.TaxesAmount;
                _dtSalesHeader.IncludedTaxesAmount = req.SalesHeader.IncludedTaxesAmount;
                _dtSalesHeader.ExcludedTaxesAmount = req.SalesHeader.ExcludedTaxesAmount;
                _dtSalesHeader.DiscountsAmount = req.SalesHeader.DiscountsAmount;
                _dtSalesHeader.TotalQuantity = req.SalesHeader.TotalQuantity;
                _dtSalesHeader.ChangeAmount = req.SalesHeader.ChangeAmount;
                _dtSalesHeader.IsCanceled = req.SalesHeader.IsCanceled;
                _dtSalesHeader.CustomerCount = req.SalesHeader.CustomerCount;
                _dtSalesHeader.RevenueStampAmount = req.SalesHeader.RevenueStampAmount;
                _dtSalesHeader.IsCancelIncreaseAutoSubTotal = req.SalesHeader.IsCancelIncreaseAutoSubTotal;
                _dtSalesHeader.RoundingAdjustmentAmount = req.SalesHeader.RoundingAdjustmentAmount;
                _dtSalesHeader.StartEInvoiceNo = req.SalesHeader.StartEInvoiceNo;
                _dtSalesHeader.EndEInvoiceNo = req.SalesHeader.EndEInvoiceNo;
                _dtSalesHeader.RandomCode = req.SalesHeader.RandomCode;
                _dtSalesHeader.EInvoiceTime = req.SalesHeader.EInvoiceTime;
                _dtSalesHeader.EInvoiceAlphabet = req.SalesHeader.EInvoiceAlphabet;
                _dtSalesHeader.IsPrintInvoice = req.SalesHeader.IsPrintInvoice;
                _dtSalesHeader.IsUseCarrier = req.SalesHeader.IsUseCarrier;
                _dtSalesHeader.REPTYPE = req.SalesHeader.REPTYPE;    //*** 2018/11/09 第一階段_POS輿企業資通訊作業規範版本2.6.0才提供
                statusSalesHeader = m.insSalesHeader(_dtSalesHeader);
                if (statusSalesHeader.ServiceStatus != CONST_SUCCEED) intSucceed = CONST_FAILURE;

                //新增交易-銷售明細 (WcfFTU_LineItem)
                webapilib.ServiceResultStatus statusLineItem = new webapilib.ServiceResultStatus() { ServiceName = "", ServiceMessage = "", ServiceStatus = CONST_SUCCEED };
                // Each status object starts as success, so a section that is never sent, such as
                // an empty line item list, is left out of the failure summary.
                List<NEWPMSlib.WcfFTU_LineItem> _dtLineItem = new List<NEWPMSlib.WcfFTU_LineItem>();
                // Every request line item becomes one row, in request order. A null LineItem list
                // throws on Count and goes to the catch.
                for (int i = 0; i < req.LineItem.Count; i++)
                {
                    NEWPMSlib.WcfFTU_LineItem row = new NEWPMSlib.WcfFTU_LineItem();
                    row.MsgId = System.Guid.NewGuid().ToString("D");
                    row.Token = _result.Token;
                    row.TransactionNo = req.LineItem[i].TransactionNo;
                    row.LineItemNo = req.LineItem[i].LineItemNo;
                    row.EntryType = req.LineItem[i].EntryType;
                    row.ItemCode = req.LineItem[i].ItemCode;
                    row.ParentCode = req.LineItem[i].ParentCode;
                    row.ParentLevel = req.LineItem[i].ParentLevel;
                    row.DepartmentCode = req.LineItem[i].DepartmentCode;
                    row.DepartmentDescription = req.LineItem[i].DepartmentDescription;
                    row.Description = req.LineItem[i].Description;
                    row.DescriptionShort = req.LineItem[i].DescriptionShort;
                    row.DescriptionLong = req.LineItem[i].DescriptionLong;
                    row.UnitPriceNormal = req.LineItem[i].UnitPriceNormal;
                    row.UnitPriceOverrided = req.LineItem[i].UnitPriceOverrided;
                    row.HasUnitPriceForSpecialSale = req.LineItem[i].HasUnitPriceForSpecialSale;
                    row.UnitPriceForSpecialSale = req.LineItem[i].UnitPriceForSpecialSale;
                    row.UnitPriceForPurchase = req.LineItem[i].UnitPriceForPurchase;
                    row.CostPrice = req.LineItem[i].CostPrice;
                    row.Quantity = req.LineItem[i].Quantity;
                    row.DiscountTotal = req.LineItem[i].DiscountTotal;
                    row.DiscountDivided = req.LineItem[i].DiscountDivided;
                    row.TaxDivided = req.LineItem[i].TaxDivided;
                    row.DescriptionForSpecialSale = req.LineItem[i].DescriptionForSpecialSale;
                    row.DifferenceForSpecialSale = req.LineItem[i].DifferenceForSpecialSale;
                    row.PromotionCodeForSpecialSale = req.LineItem[i].PromotionCodeForSpecialSale;
                    row.Amount = req.LineItem[i].Amount;
                    row.PriceType = req.LineItem[i].PriceType;
                    row.TaxGroupCode = req.LineItem[i].TaxGroupCode;
                    row.IsTaxExempted = req.LineItem[i].IsTaxExempted;
                    row.IsCanceled = req.LineItem[i].IsCanceled;
                    row.DepartmentTypeCode = req.LineItem[i].DepartmentTypeCode;
                    row.Volume = req.LineItem[i].Volume;
                    row.IsServiceCharge = req.LineItem[i].IsServiceCharge;
                    row.IncreaseDivided = req.LineItem[i].IncreaseDivided;
                    row.MarkupRatio = req.LineItem[i].MarkupRatio;
                    row.EInvoiceNo = req.LineItem[i].EInvoiceNo;
                    row.DTVER = req.LineItem[i].DTVER;    //*** 2018/11/09 第一階段_POS輿企業資通訊作業規範版本2.6.0才提供
                    //      *** 第一階段 _POS輿企業資通訊作業規範 範例沒有提供處理規劃
                    row.MM1 = req.LineItem[i].MM1;
                    row.MM1Group = req.LineItem[i].MM1Group;
                    row.MM2 = req.LineItem[i].MM2;
                    row.MM2Group = req.LineItem[i].MM2Group;
                    row.MM3 = req.LineItem[i].MM3;
                    row.MM3Group = req.LineItem[i].MM3Group;
                    row.MM4 = req.LineItem[i].MM4;
                    row.MM4Group = req.LineItem[i].MM4Group;
                    row.MM5 = req.LineItem[i].MM5;
                    row.MM5Group = req.LineItem[i].MM5Group;
                    row.IsOrigCanceled = req.LineItem[i].IsOrigCanceled;
                    row.ItemTranType = req.LineItem[i].ItemTranType;
                    row.ItemType = req.LineItem[i].ItemType;
                    _dtLineItem.Add(row);
                }
                // insLineItem is called once with the whole list, and only when there is at least
                // one item.
                if (_dtLineItem.Count > 0)
                {
                    statusLineItem = m.insLineItem(_dtLineItem);
                    if (statusLineItem.ServiceStatus != CONST_SUCCEED) intSucceed = CONST_FAILURE;
                }

                //新增交易-稅資料 (WcfFTU_Tax)
                webapilib.ServiceResultStatus statusTax = new webapilib.ServiceResultStatus() { ServiceName = "", ServiceMessage = "", ServiceStatus = CONST_SUCCEED };
                NEWPMSlib.WcfFTU_Tax _dtTax = new NEWPMSlib.WcfFTU_Tax();
                _dtTax.MsgId = System.Guid.NewGuid().ToString("D");
                _dtTax.Token = _result.Token;
                // The tax row takes its TransactionNo from SalesHeader rather than from the Tax
                // section. Only a single tax entry per request is stored.
                _dtTax.TransactionNo = req.SalesHeader.TransactionNo;
                _dtTax.TaxCode = req.Tax.TaxCode;
                _dtTax.TargetAmount = req.Tax.TargetAmount;
                _dtTax.TargetQuantity = req.Tax.TargetQuantity;
                _dtTax.TaxAmount = req.Tax.TaxAmount;
                statusTax = m.insTax(_dtTax);
                if (statusTax.ServiceStatus != CONST_SUCCEED) intSucceed = CONST_FAILURE;

                //新增交易-付款資料 (WcfFTU_Payment)
                webapilib.ServiceResultStatus statusPayment = new webapilib.ServiceResultStatus() { ServiceName = "", ServiceMessage = "", ServiceStatus = CONST_SUCCEED };
                // Only one payment entry per request is copied, and its TransactionNo comes from
                // the Payment section itself.
                NEWPMSlib.WcfFTU_Payment _dtPayment = new NEWPMSlib.WcfFTU_Payment();
                _dtPayment.MsgId = System.Guid.NewGuid().ToString("D");
                _dtPayment.Token = _result.Token;
                _dtPayment.TransactionNo = req.Payment.TransactionNo;
                _dtPayment.LineNo = req.Payment.LineNo;
                _dtPayment.PaymentCode = req.Payment.PaymentCode;
                _dtPayment.TicketCode = req.Payment.TicketCode;
                _dtPayment.PaymentSummaryGroupCode = req.Payment.PaymentSummaryGroupCode;
                _dtPayment.PaymentSummaryGroupDescription = req.Payment.PaymentSummaryGroupDescription;
                _dtPayment.FaceAmount = req.Payment.FaceAmount;
                _dtPayment.DepositAmount = req.Payment.DepositAmount;
                _dtPayment.Amount = req.Payment.Amount;
                _dtPayment.TicketCount = req.Payment.TicketCount;
                _dtPayment.TicketNoChangeAmount = req.Payment.TicketNoChangeAmount;
                _dtPayment.Description = req.Payment.Description;
                _dtPayment.TicketChangeAmount = req.Payment.TicketChangeAmount;
                _dtPayment.IsRevenueStampTarget = req.Payment.IsRevenueStampTarget;
                _dtPayment.TaxDivided = req.Payment.TaxDivided;

                _dtPayment.CardNumber = req.Payment.CardNumber; //***2018/11/13第一階段流水號5.3.1.1版才提供 原先稱為OtherMedia，該版參考項目規格提供欄位名稱為CardNumber
                statusPayment = m.insPayment(_dtPayment);
                if (statusPayment.ServiceStatus != CONST_SUCCEED) intSucceed = CONST_FAILURE;

                //新增交易-交易表頭 (WcfFTU_TransactionHeader)
                webapilib.ServiceResultStatus statusTransactionHeader = new webapilib.ServiceResultStatus() { ServiceName = "", ServiceMessage = "", ServiceStatus = CONST_SUCCEED };
                // Carries the same TransactionHeader identifiers that the response echoes, plus
                // the business date, operator and shift fields.
                NEWPMSlib.WcfFTU_TransactionHeader _dtTransactionHeader = new NEWPMSlib.WcfFTU_TransactionHeader();
                _dtTransactionHeader.MsgId = System.Guid.NewGuid().ToString("D");
                _dtTransactionHeader.Token = _result.Token;
                _dtTransactionHeader.TransactionNo = req.TransactionHeader.TransactionNo;
                _dtTransactionHeader.CompanyCode = req.TransactionHeader.CompanyCode;
                _dtTransactionHeader.StoreCode = req.TransactionHeader.StoreCode;
                _dtTransactionHeader.TerminalNo = req.TransactionHeader.TerminalNo;
                _dtTransactionHeader.SystemDateTime = req.TransactionHeader.SystemDateTime;
                _dtTransactionHeader.BusinessDate = req.TransactionHeader.BusinessDate;
                _dtTransactionHeader.BusinessCount = req.TransactionHeader.BusinessCount;
                _dtTransactionHeader.TransactionType = req.TransactionHeader.TransactionType;
                _dtTransactionHeader.IsTrainingMode = req.TransactionHeader.IsTrainingMode;
                _dtTransactionHeader.ReceiptNo = req.TransactionHeader.ReceiptNo;
                _dtTransactionHeader.OperatorCode = req.TransactionHeader.OperatorCode;
                _dtTransactionHeader.OperatorName = req.TransactionHeader.OperatorName;
                _dtTransactionHeader.ShiftCount = req.TransactionHeader.ShiftCount;
                _dtTransactionHeader.SaleType = req.TransactionHeader.SaleType;
                statusTransactionHeader = m.insTransactionHeader(_dtTransactionHeader);
                if (statusTransactionHeader.ServiceStatus != CONST_SUCCEED) intSucceed = CONST_FAILURE;

                //新增交易-統編 (WcfFTU_Company)
                webapilib.ServiceResultStatus statusCompany = new webapilib.ServiceResultStatus() { ServiceName = "", ServiceMessage = "", ServiceStatus = CONST_SUCCEED };
                // A single company tax ID row is written per request, keyed by the Company
                // section's own TransactionNo.
                NEWPMSlib.WcfFTU_Company _dtCompany = new NEWPMSlib.WcfFTU_Company();
                _dtCompany.MsgId = System.Guid.NewGuid().ToString("D");
                _dtCompany.Token = _result.Token;
                _dtCompany.TransactionNo = req.Company.TransactionNo;
                _dtCompany.CompanyTaxIdNumber = req.Company.CompanyTaxIdNumber;
                statusCompany = m.insCompany(_dtCompany);
                if (statusCompany.ServiceStatus != CONST_SUCCEED) intSucceed = CONST_FAILURE;

                //判斷交易是否成功
                if (intSucceed != CONST_SUCCEED)
                {
                    // Result becomes a ServiceName:ServiceMessage entry, ended by ';', for every
                    // section that failed. For example, if tax and payment both fail, it holds the
                    // tax entry followed by the payment entry.
                    _result.ResCode = "9998";
                    _result.ResMessage = "失敗";
                    String _resultCode = "";
                    if (statusSalesHeader.ServiceStatus != CONST_SUCCEED) _resultCode += String.Format("{0}:{1};", statusSalesHeader.ServiceName, statusSalesHeader.ServiceMessage);
                    if (statusLineItem.ServiceStatus != CONST_SUCCEED) _resultCode += String.Format("{0}:{1};", statusLineItem.ServiceName, statusLineItem.ServiceMessage);
                    if (statusTax.ServiceStatus != CONST_SUCCEED) _resultCode += String.Format("{0}:{1};", statusTax.ServiceName, statusTax.ServiceMessage);
                    if (statusPayment.ServiceStatus != CONST_SUCCEED) _resultCode += String.Format("{0}:{1};", statusPayment.ServiceName, statusPayment.ServiceMessage);
                    if (statusTransactionHeader.ServiceStatus != CONST_SUCCEED) _resultCode += String.Format("{0}:{1};", statusTransactionHeader.ServiceName, statusTransactionHeader.ServiceMessage);
                    if (statusCompany.ServiceStatus != CONST_SUCCEED) _resultCode += String.Format("{0}:{1};", statusCompany.ServiceName, statusCompany.ServiceMessage);
                    //當304失敗時 轉檔失敗 清除此轉檔之306產生之所有交易資料
                    _result.TokenInfoSaleData.Result = _resultCode;
                    // The cleanup runs after the failure details are collected. Its result is not
                    // checked, so the response reports 9998 whatever the delete does.
                    m.FTU_delTransactionData(_result.Token);
                }
            }
            catch (Exception exp)
            {
                // A throw from any copy or insert lands here, and Result holds only the exception
                // message. A new mainfunc is created because m is scoped to the try block.
                _result.ResCode = "9999";
                _result.ResMessage = "失敗";
                _result.TokenInfoSaleData.Result = exp.Message;
                new NEWPMSlib.mainfunc().FTU_delTransactionData(_result.Token);
            }
            return _result;
        }
        #endregion


        #region "轉檔記錄Log"
        /// <summary>
        /// 單筆轉檔記錄
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "insTransactionDatalog")]
        public webapilib.ServiceResultStatus insTransactionDatalog(NEWPMSlib.WcfFTU_TransactionDatalog log)
        {
            // Writes one conversion log record through mainfunc and maps its int result onto a
            // ServiceResultStatus named insTransactionDatalog. Any non-zero result becomes
            // CONST_FAILURE with a fixed message, and the underlying reason is not passed on.
            webapilib.ServiceResultStatus result = new webapilib.ServiceResultStatus()
            {
                ServiceName = "insTransactionDatalog",
                ServiceMessage = "",
                ServiceStatus = CONST_SUCCEED
            };

            NEWPMSlib.mainfunc m = new NEWPMSlib.mainfunc();
            int intSucceed = CONST_SUCCEED;

            //新增交易-轉檔記錄Log (WcfFTU_TransactionDatalog)
            intSucceed = m.FTU_insTransactionDatalog(log);
            if (intSucceed != CONST_SUCCEED)
            {
                result.ServiceStatus = CONST_FAILURE;
                result.ServiceMessage = "轉檔記錄Log寫入失敗";
            }
            return result;
        }

        /// <summary>
        /// 查詢轉檔記錄
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "qryTransactionDatalog")]
        public webapilib.ServiceResultStatus qryTransactionDatalog(NEWPMSlib.WcfFTU_TransactionDatalog log)
        {
            // Checks whether a conversion log record matching log exists. ServiceStatus here
            // reports found (CONST_SUCCEED, "檔案已經存在") or not found (CONST_FAILURE, "檔案不存在"), so
            // callers read it as an existence flag rather than as call success. Any non-zero
            // result from FTU_qryTransactionDatalog counts as not found.
            webapilib.ServiceResultStatus result = new webapilib.ServiceResultStatus()
            {
                ServiceName = "qryTransactionDatalog",
                ServiceMessage = "",
                ServiceStatus = CONST_SUCCEED
            };

            NEWPMSlib.mainfunc m = new NEWPMSlib.mainfunc();
            int intSucceed = CONST_SUCCEED;

            //查詢轉檔記錄 (WcfFTU_TransactionDatalog)
            intSucceed = m.FTU_qryTransactionDatalog(log);
            if (intSucceed == CONST_SUCCEED)
            {
                result.ServiceStatus = CONST_SUCCEED;
                result.ServiceMessage = "檔案已經存在";
            }
            else
            {
                result.ServiceStatus = CONST_FAILURE;
                result.ServiceMessage = "檔案不存在";
            }
            return result;
        }
        #endregion

        #region "LINE通報系統"
        /// <summary>
        /// POS客戶端發送通報訊息
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "JsonUpdateLINE2POS")]
        public webapilib.resLINE2POS JsonUpdateLINE2POS(webapilib.reqLINE2POS req)
        {
            //建立回應
            webapilib.resLINE2POS _result = new webapilib.resLINE2POS()
            {
                APIKey = "",
                SecureKey = "",
                returnCode = "",
                returnDateTime = "",
                returnMessage = ""
            };
            // Sends a POS notice to every LINE Notify token registered for the configured client.
            // The steps run in order and each guard returns early: no client setting gives 1006, a
            // database error 1005, no registered tokens 1007, and no matching message definition
            // 1008. The store name lookup is best effort. Once sending starts, the reply is always
            // 0000, with the success and failure counts and each failure text in returnMessage.
            NEWPMSlib.mainfunc m = new NEWPMSlib.mainfunc();
            // Proc_id is only placed on the filter object below and is not written anywhere here.
            String Proc_id = "JsonSelectLINE2POS";
            Int32 vlen = 0;
            Int32 successCount = 0;
            Int32 failureCount = 0;
            List<string> reRes = new List<string>();

            //取得附掛APP的APIKEY
            String pageAddr = ISDBNULLT(System.Web.Configuration.WebConfigurationManager.AppSettings["PageAddr"]);
            // Both settings pass through ISDBNULLT, so a missing key reads as an empty string.
            // PageAddr is appended as-is as the last line of the notice. The JsonSelectLINE2POS
            // value is the client ID that keys both lookups.
            String Client_ID = ISDBNULLT(System.Web.Configuration.WebConfigurationManager.AppSettings["JsonSelectLINE2POS"]);
            if (Client_ID.Length == 0)
            {
                _result.APIKey = "";
                _result.SecureKey = "";
                _result.returnCode = "1006";
                _result.returnDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                _result.returnMessage = "通報未定義";
                return _result;
            }

            //取得LineNotify_Access_Token
            List<NEWPMSlib.LineNotify> rowLip = new List<NEWPMSlib.LineNotify>();
            // Each lookup opens and disposes its own NEWPMSContainer. Rows are copied into new
            // objects inside the using block because the query is only enumerated there.
            using (NEWPMSlib.NEWPMSContainer NEWPMS = new NEWPMSlib.NEWPMSContainer())
            {
                try
                {
                    // _LineNotify only carries Client_ID into the query; its other fields are not
                    // read.
                    NEWPMSlib.LineNotify _LineNotify = new NEWPMSlib.LineNotify();
                    _LineNotify.access_token = "";
                    _LineNotify.authorize_code = "";
                    _LineNotify.Client_ID = Client_ID;
                    _LineNotify.CREATE_ID = Proc_id;
                    _LineNotify.CREATE_DT = System.DateTime.Now;

                    // Every row for the client is kept, so each registered token, duplicates
                    // included, receives the notice.
                    var result = (from a in NEWPMS.LineNotify where a.Client_ID == _LineNotify.Client_ID select a);
                    foreach (var row in result)
                    {
                        NEWPMSlib.LineNotify _rowNotify = new NEWPMSlib.LineNotify();
                        _rowNotify.access_token = ISDBNULLT(row.access_token);
                        _rowNotify.authorize_code = ISDBNULLT(row.authorize_code);
                        _rowNotify.Client_ID = ISDBNULLT(row.Client_ID);
                        _rowNotify.CREATE_ID = ISDBNULLT(row.CREATE_ID);
                        _rowNotify.CREATE_DT = Convert.ToDateTime(row.CREATE_DT);
                        rowLip.Add(_rowNotify);
                    }
                }
                catch (Exception exp)
                {
                    // A query failure returns the full ToString text of the exception as
                    // returnMessage.
                    _result.APIKey = "";
                    _result.SecureKey = "";
                    _result.returnCode = "1005";
                    _result.returnDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                    _result.returnMessage = exp.ToString();
                    return _result;
                }
            }
            // Checked after the container is disposed, so a client with no rows is reported as
            // 1007 rather than as an error.
            if (rowLip.Count == 0)
            {
                _result.APIKey = "";
                _result.SecureKey = "";
                _result.returnCode = "1007";
                _result.returnDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                _result.returnMessage = "POS通報未註冊任何人";
                return _result;
            }

            //取得POS訊息定義的通報內容
            NEWPMSlib.LINE_pos rowPos = new NEWPMSlib.LINE_pos();
            // vlen counts definitions matching Client_ID and req.Code. If several match, the loop
            // keeps overwriting rowPos, so the last row enumerated wins.
            vlen = 0;
            using (NEWPMSlib.NEWPMSContainer NEWPMS = new NEWPMSlib.NEWPMSContainer())
            {
                try
                {
                    NEWPMSlib.LINE_pos _LINE_pos = new NEWPMSlib.LINE_pos();
                    _LINE_pos.MsgId = "";
                    _LINE_pos.Client_ID = Client_ID;
                    _LINE_pos.Code = req.Code;
                    _LINE_pos.CodeName = "";
                    _LINE_pos.REMARK = "";
                    _LINE_pos.CREATE_ID = "";
                    _LINE_pos.CREATE_DT = System.DateTime.Now;

                    var result = (from a in NEWPMS.LINE_pos where a.Client_ID == _LINE_pos.Client_ID && a.Code == _LINE_pos.Code select a);
                    foreach (var row in result)
                    {
                        rowPos.MsgId = ISDBNULLT(row.MsgId);
                        rowPos.Client_ID = ISDBNULLT(row.Client_ID);
                        rowPos.Code = ISDBNULLT(row.Code);
                        rowPos.CodeName = ISDBNULLT(row.CodeName);
                        rowPos.REMARK = ISDBNULLT(row.REMARK);
                        rowPos.CREATE_ID = ISDBNULLT(row.CREATE_ID);
                        rowPos.CREATE_DT = Convert.ToDateTime(row.CREATE_DT);
                        vlen++;
                    }
                }
                catch (Exception exp)
                {
                    _result.APIKey = "";
                    _result.SecureKey = "";
                    _result.returnCode = "1005";
                    _result.returnDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                    _result.returnMessage = exp.ToString();
                    return _result;
                }
            }
            // No definition for this client and req.Code means nothing is sent at all.
            if (vlen == 0)
            {
                _result.APIKey = "";
                _result.SecureKey = "";
                _result.returnCode = "1008";
                _result.returnDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                _result.returnMessage = "POS通報未找到相符合訊息定義";
                return _result;
            }

            //取得POS店號的門市名稱
            NEWPMSlib.vPOS_storedat rowVSto = new NEWPMSlib.vPOS_storedat();
            // Looks up the store by req.NO_STORE. As with the definition lookup, the last matching
            // row wins.
            using (NEWPMSlib.NEWPMSContainer NEWPMS = new NEWPMSlib.NEWPMSContainer())
            {
                try
                {
                    NEWPMSlib.vPOS_storedat _vPOS_storedat = new NEWPMSlib.vPOS_storedat();
                    _vPOS_storedat.MsgId = "";
                    _vPOS_storedat.NO_STORE = req.NO_STORE;
                    _vPOS_storedat.NM_STORE = "";
                    _vPOS_storedat.KEY_TEXT = "";

                    var result = (from a in NEWPMS.vPOS_storedat where a.NO_STORE == _vPOS_storedat.NO_STORE select a);
                    foreach (var row in result)
                    {
                        // Trim on a null column throws. That and any other error is discarded by
                        // the catch below, leaving rowVSto partly or not filled, and the notice is
                        // still sent.
                        rowVSto.MsgId = row.MsgId.Trim();
                        rowVSto.NO_STORE = row.NO_STORE.Trim();
                        rowVSto.NM_STORE = row.NM_STORE.Trim();
                        rowVSto.KEY_TEXT = row.KEY_TEXT.Trim();
                    }
                }
                catch (Exception exp)
                {
                    exp.ToString();
                }
            }

            //發送POST通報
            String ssendMessage = String.Empty;
            // The notice starts with a line break, followed by lines for the code, code name,
            // store number with the store name in parentheses, POS_ID, and finally PageAddr. For
            // example, store 101 named Main gives the line 【通報門市】101(Main).
            ssendMessage += Environment.NewLine;
            ssendMessage += String.Format("【訊息代碼】{0}", rowPos.Code) + Environment.NewLine;
            ssendMessage += String.Format("【訊息名稱】{0}", rowPos.CodeName) + Environment.NewLine;
            ssendMessage += String.Format("【通報門市】{0}({1})", req.NO_STORE, rowVSto.NM_STORE) + Environment.NewLine;
            ssendMessage += String.Format("【收銀機號】{0}", req.POS_ID) + Environment.NewLine;
            ssendMessage += String.Format("{0}", pageAddr) + Environment.NewLine;

            //合併所有訊息並發送
            for (int i = 0; i < rowLip.Count; i++)
            {
                // Sends to the tokens one at a time. An empty string from Notification counts as
                // success; anything else is recorded and counted as a failure, and the loop always
                // goes on to the next token.
                String _oRes = Notification(rowLip[i].access_token, ssendMessage);
                if (_oRes.Length > 0)
                {
                    reRes.Add(_oRes);
                    failureCount++;
                }
                else successCount++;
            }

            //合併發送結果
            String srt = String.Empty;
            // For example, three tokens with one failure give "發送完成，成功 2 筆，失敗 1 筆。" followed by a
            // line break and that one error text.
            if (reRes.Count == 0) srt = String.Format("發送完成，成功 {0} 筆，失敗 {1} 筆。", successCount, failureCount);
            else
            {
                srt += String.Format("發送完成，成功 {0} 筆，失敗 {1} 筆。", successCount, failureCount) + Environment.NewLine;
                for (int i = 0; i < reRes.Count; i++) srt += reRes[i] + Environment.NewLine;
            }
            _result.APIKey = "";
            _result.SecureKey = "";
            // 0000 only means sending was attempted, even when every send failed. The per-token
            // results are in returnMessage.
            _result.returnCode = "0000";
            _result.returnDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
            _result.returnMessage = srt;
            return _result;
        }
        #endregion
    }
}
