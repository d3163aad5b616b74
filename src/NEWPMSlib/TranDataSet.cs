/*
 * Holds one POS transaction as uploaded: a TranDataSet groups a transaction header, a sales
 * header, a list of line items, and one tax, one payment and one company part. Every value,
 * including amounts, dates and flags, is a string, so nothing is parsed or checked at this layer.
 * These part classes are also the base classes of the WcfFTU_ entities, so each property here
 * becomes a table column. Every part except Tax carries TransactionNo to tie it to the sale.
 */
using System.Collections.Generic;

namespace NEWPMSlib
{
    /// <summary>
    /// POS上傳的一筆交易資料
    /// </summary>
    public class TranDataSet
    {
        public TransactionHeader TransactionHeader { get; set; }
        public SalesHeader SalesHeader { get; set; }
        /// <summary>
        /// This is the only part that can hold several entries, and it becomes one row per item;
        /// insLineItem calls ToArray on it before insRows' try block, so a null list throws to the
        /// caller instead of returning a failure status.
        /// </summary>
        public List<LineItem> LineItem { get; set; }
        /// <summary>
        /// Tax has no TransactionNo of its own, so the stored WcfFTU_Tax row needs the number
        /// supplied separately.
        /// </summary>
        public Tax Tax { get; set; }
        /// <summary>
        /// A TranDataSet holds a single Payment, so one upload carries one payment line even though
        /// the class has a LineNo.
        /// </summary>
        public Payment Payment { get; set; }
        /// <summary>
        /// In the shown tests, a missing Company part makes the upload fail with ResCode 9999 and
        /// nothing is stored.
        /// </summary>
        public Company Company { get; set; }
    }

    /// <summary>
    /// 交易表頭
    /// </summary>
    public class TransactionHeader
    {
        /// <summary>
        /// This number repeats in every part except Tax and is echoed back as
        /// TokenInfoSaleData.TransactionNo.
        /// </summary>
        public string TransactionNo { get; set; }
        public string CompanyCode { get; set; }
        public string StoreCode { get; set; }
        public string TerminalNo { get; set; }
        /// <summary>
        /// Dates and times are kept as text in whatever form the POS sends; no format is enforced
        /// here.
        /// </summary>
        public string SystemDateTime { get; set; }
        public string BusinessDate { get; set; }
        public string BusinessCount { get; set; }
        public string TransactionType { get; set; }
        /// <summary>
        /// Flags such as this one are strings, so any test of their value is a string comparison
        /// made elsewhere.
        /// </summary>
        public string IsTrainingMode { get; set; }
        public string ReceiptNo { get; set; }
        public string OperatorCode { get; set; }
        public string OperatorName { get; set; }
        public string ShiftCount { get; set; }
        public string SaleType { get; set; }
    }

    /// <summary>
    /// 銷售表頭
    /// </summary>
    public class SalesHeader
    {
        public string TransactionNo { get; set; }
        public string ReferenceDateTime { get; set; }
        /// <summary>
        /// Amounts are text, so any total or comparison must first parse them; a non-numeric value
        /// is stored as it is.
        /// </summary>
        public string TotalAmount { get; set; }
        public string TotalAmountWithTaxes { get; set; }
        public string TotalAmountWithNoTaxes { get; set; }
        public string TotalAmountForNonCountForSales { get; set; }
        public string TaxesAmount { get; set; }
        public string IncludedTaxesAmount { get; set; }
        public string ExcludedTaxesAmount { get; set; }
        public string DiscountsAmount { get; set; }
        public string TotalQuantity { get; set; }
        public string ChangeAmount { get; set; }
        public string IsCanceled { get; set; }
        public string CustomerCount { get; set; }
        public string RevenueStampAmount { get; set; }
        public string IsCancelIncreaseAutoSubTotal { get; set; }
        public string RoundingAdjustmentAmount { get; set; }
        /// <summary>
        /// The invoice number range, random code and time stay as separate strings and are stored
        /// without any check that they agree.
        /// </summary>
        public string StartEInvoiceNo { get; set; }
        public string EndEInvoiceNo { get; set; }
        public string RandomCode { get; set; }
        public string EInvoiceTime { get; set; }
        public string EInvoiceAlphabet { get; set; }
        public string IsPrintInvoice { get; set; }
        public string IsUseCarrier { get; set; }
        public string REPTYPE { get; set; }
    }

    /// <summary>
    /// 銷售明細
    /// </summary>
    public class LineItem
    {
        public string TransactionNo { get; set; }
        /// <summary>
        /// This distinguishes the items of one transaction; the tests look up a stored item by
        /// TransactionNo's token and LineItemNo '1'.
        /// </summary>
        public string LineItemNo { get; set; }
        public string EntryType { get; set; }
        public string ItemCode { get; set; }
        public string ParentCode { get; set; }
        public string ParentLevel { get; set; }
        public string DepartmentCode { get; set; }
        public string DepartmentDescription { get; set; }
        public string Description { get; set; }
        public string DescriptionShort { get; set; }
        public string DescriptionLong { get; set; }
        public string UnitPriceNormal { get; set; }
        public string UnitPriceOverrided { get; set; }
        public string HasUnitPriceForSpecialSale { get; set; }
        public string UnitPriceForSpecialSale { get; set; }
        public string UnitPriceForPurchase { get; set; }
        public string CostPrice { get; set; }
        public string Quantity { get; set; }
        public string DiscountTotal { get; set; }
        public string DiscountDivided { get; set; }
        public string TaxDivided { get; set; }
        public string DescriptionForSpecialSale { get; set; }
        /// <summary>
        /// Special-sale difference and promotion code are stored unchanged; uploading 5 and P1
        /// yields "5/P1" when the two columns are concatenated.
        /// </summary>
        public string DifferenceForSpecialSale { get; set; }
        public string PromotionCodeForSpecialSale { get; set; }
        public string Amount { get; set; }
        public string PriceType { get; set; }
        public string TaxGroupCode { get; set; }
        public string IsTaxExempted { get; set; }
        public string IsCanceled { get; set; }
        public string DepartmentTypeCode { get; set; }
        public string Volume { get; set; }
        public string IsServiceCharge { get; set; }
        public string IncreaseDivided { get; set; }
        public string MarkupRatio { get; set; }
        public string EInvoiceNo { get; set; }
        public string DTVER { get; set; }
        public string MM1 { get; set; }
        public string MM1Group { get; set; }
        public string MM2 { get; set; }
        public string MM2Group { get; set; }
        public string MM3 { get; set; }
        public string MM3Group { get; set; }
        public string MM4 { get; set; }
        public string MM4Group { get; set; }
        public string MM5 { get; set; }
        public string MM5Group { get; set; }
        public string IsOrigCanceled { get; set; }
        public string ItemTranType { get; set; }
        public string ItemType { get; set; }
    }

    /// <summary>
    /// 稅資料
    /// </summary>
    public class Tax
    {
        /// <summary>
        /// There is no TransactionNo here, unlike the other parts; WcfFTU_Tax adds it.
        /// </summary>
        public string TaxCode { get; set; }
        public string TargetAmount { get; set; }
        public string TargetQuantity { get; set; }
        public string TaxAmount { get; set; }
    }

    /// <summary>
    /// 付款資料
    /// </summary>
    public class Payment
    {
        public string TransactionNo { get; set; }
        public string LineNo { get; set; }
        public string PaymentCode { get; set; }
        public string TicketCode { get; set; }
        public string PaymentSummaryGroupCode { get; set; }
        public string PaymentSummaryGroupDescription { get; set; }
        public string FaceAmount { get; set; }
        public string DepositAmount { get; set; }
        public string Amount { get; set; }
        public string TicketCount { get; set; }
        public string TicketNoChangeAmount { get; set; }
        public string Description { get; set; }
        public string TicketChangeAmount { get; set; }
        public string IsRevenueStampTarget { get; set; }
        public string TaxDivided { get; set; }
        public string CardNumber { get; set; }
    }

    /// <summary>
    /// 統編
    /// </summary>
    public class Company
    {
        /// <summary>
        /// The shown tests reject a Company part without TransactionNo (insCompany fails with
        /// ResCode 9998), so this field is needed for the part to be stored.
        /// </summary>
        public string TransactionNo { get; set; }
        public string CompanyTaxIdNumber { get; set; }
    }
}
