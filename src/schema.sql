-- NEWPMS schema for PostgreSQL: the tables NEWPMSlib.NEWPMSContainer reads and writes.
-- POS data fields are kept as the POS sends them (text); every row carries its transaction number.

CREATE TABLE IF NOT EXISTS "WcfFTU_TransactionHeader" (
    "MsgId" text PRIMARY KEY, "Token" text NOT NULL, "TransactionNo" text NOT NULL,
    "CompanyCode" text, "StoreCode" text, "TerminalNo" text, "SystemDateTime" text,
    "BusinessDate" text, "BusinessCount" text, "TransactionType" text, "IsTrainingMode" text,
    "ReceiptNo" text, "OperatorCode" text, "OperatorName" text, "ShiftCount" text, "SaleType" text
);

CREATE TABLE IF NOT EXISTS "WcfFTU_SalesHeader" (
    "MsgId" text PRIMARY KEY, "Token" text NOT NULL, "TransactionNo" text NOT NULL,
    "ReferenceDateTime" text, "TotalAmount" text, "TotalAmountWithTaxes" text,
    "TotalAmountWithNoTaxes" text, "TotalAmountForNonCountForSales" text, "TaxesAmount" text,
    "IncludedTaxesAmount" text, "ExcludedTaxesAmount" text, "DiscountsAmount" text,
    "TotalQuantity" text, "ChangeAmount" text, "IsCanceled" text, "CustomerCount" text,
    "RevenueStampAmount" text, "IsCancelIncreaseAutoSubTotal" text, "RoundingAdjustmentAmount" text,
    "StartEInvoiceNo" text, "EndEInvoiceNo" text, "RandomCode" text, "EInvoiceTime" text,
    "EInvoiceAlphabet" text, "IsPrintInvoice" text, "IsUseCarrier" text, "REPTYPE" text
);

CREATE TABLE IF NOT EXISTS "WcfFTU_LineItem" (
    "MsgId" text PRIMARY KEY, "Token" text NOT NULL, "TransactionNo" text NOT NULL,
    "LineItemNo" text, "EntryType" text, "ItemCode" text, "ParentCode" text, "ParentLevel" text,
    "DepartmentCode" text, "DepartmentDescription" text, "Description" text,
    "DescriptionShort" text, "DescriptionLong" text, "UnitPriceNormal" text,
    "UnitPriceOverrided" text, "HasUnitPriceForSpecialSale" text, "UnitPriceForSpecialSale" text,
    "UnitPriceForPurchase" text, "CostPrice" text, "Quantity" text, "DiscountTotal" text,
    "DiscountDivided" text, "TaxDivided" text, "DescriptionForSpecialSale" text,
    "DifferenceForSpecialSale" text, "PromotionCodeForSpecialSale" text, "Amount" text,
    "PriceType" text, "TaxGroupCode" text, "IsTaxExempted" text, "IsCanceled" text,
    "DepartmentTypeCode" text, "Volume" text, "IsServiceCharge" text, "IncreaseDivided" text,
    "MarkupRatio" text, "EInvoiceNo" text, "DTVER" text, "MM1" text, "MM1Group" text, "MM2" text,
    "MM2Group" text, "MM3" text, "MM3Group" text, "MM4" text, "MM4Group" text, "MM5" text,
    "MM5Group" text, "IsOrigCanceled" text, "ItemTranType" text, "ItemType" text
);

CREATE TABLE IF NOT EXISTS "WcfFTU_Tax" (
    "MsgId" text PRIMARY KEY, "Token" text NOT NULL, "TransactionNo" text NOT NULL,
    "TaxCode" text, "TargetAmount" text, "TargetQuantity" text, "TaxAmount" text
);

CREATE TABLE IF NOT EXISTS "WcfFTU_Payment" (
    "MsgId" text PRIMARY KEY, "Token" text NOT NULL, "TransactionNo" text NOT NULL,
    "LineNo" text, "PaymentCode" text, "TicketCode" text, "PaymentSummaryGroupCode" text,
    "PaymentSummaryGroupDescription" text, "FaceAmount" text, "DepositAmount" text, "Amount" text,
    "TicketCount" text, "TicketNoChangeAmount" text, "Description" text, "TicketChangeAmount" text,
    "IsRevenueStampTarget" text, "TaxDivided" text, "CardNumber" text
);

CREATE TABLE IF NOT EXISTS "WcfFTU_Company" (
    "MsgId" text PRIMARY KEY, "Token" text NOT NULL, "TransactionNo" text NOT NULL,
    "CompanyTaxIdNumber" text
);

CREATE TABLE IF NOT EXISTS "WcfFTU_TransactionDatalog" ("FileName" text PRIMARY KEY);

CREATE TABLE IF NOT EXISTS "LineNotify" (
    "access_token" text NOT NULL, "authorize_code" text, "Client_ID" text NOT NULL,
    "CREATE_ID" text, "CREATE_DT" timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS "LINE_pos" (
    "MsgId" text PRIMARY KEY, "Client_ID" text NOT NULL, "Code" text NOT NULL, "CodeName" text, "REMARK" text,
    "CREATE_ID" text, "CREATE_DT" timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS "vPOS_storedat" (
    "MsgId" text PRIMARY KEY, "NO_STORE" text NOT NULL, "NM_STORE" text NOT NULL, "KEY_TEXT" text NOT NULL DEFAULT ''
);
