/*
 * Stores the parts of an upload and the transfer-log rows through NEWPMSContainer, using a new
 * context for each call, and reports results as 0 for success and 1 for failure. Every insert
 * wrapper goes through insRows, which adds the given rows and saves them in one SaveChanges call.
 * insRows turns any exception into a ServiceResultStatus that carries the innermost exception
 * message. Because each part is saved by its own call, FTU_delTransactionData is what removes the
 * rows already stored under a token.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NEWPMSlib
{
    /// <summary>
    /// 306系列交易資料與轉檔記錄的寫入、查詢與刪除
    /// </summary>
    public class mainfunc
    {
        /// <summary>
        /// These two codes serve as ServiceStatus values and as int results;
        /// FTU_qryTransactionDatalog reuses them to mean exists and does not exist.
        /// </summary>
        private const int CONST_SUCCEED = 0;    // 成功
        private const int CONST_FAILURE = 1;    // 失敗

        /// <summary>
        /// Each wrapper is a separate SaveChanges, so a failure in a later part leaves the earlier
        /// parts stored until they are deleted by token.
        /// </summary>
        public webapilib.ServiceResultStatus insTransactionHeader(WcfFTU_TransactionHeader row) { return insRows("insTransactionHeader", row); }
        public webapilib.ServiceResultStatus insSalesHeader(WcfFTU_SalesHeader row) { return insRows("insSalesHeader", row); }
        /// <summary>
        /// ToArray yields a WcfFTU_LineItem[], which converts to object[] and becomes the params
        /// array itself, so each item is added as its own row; a single row passed elsewhere is
        /// wrapped into an array of one.
        /// </summary>
        public webapilib.ServiceResultStatus insLineItem(List<WcfFTU_LineItem> rows) { return insRows("insLineItem", rows.ToArray()); }
        public webapilib.ServiceResultStatus insTax(WcfFTU_Tax row) { return insRows("insTax", row); }
        public webapilib.ServiceResultStatus insPayment(WcfFTU_Payment row) { return insRows("insPayment", row); }
        public webapilib.ServiceResultStatus insCompany(WcfFTU_Company row) { return insRows("insCompany", row); }

        /// <summary>
        /// 清除此Token之所有交易資料
        /// </summary>
        public int FTU_delTransactionData(String token)
        {
            try
            {
                using (NEWPMSContainer NEWPMS = new NEWPMSContainer())
                {
                    NEWPMS.RemoveRange(NEWPMS.WcfFTU_TransactionHeader.Where(a => a.Token == token));
                    NEWPMS.RemoveRange(NEWPMS.WcfFTU_SalesHeader.Where(a => a.Token == token));
                    NEWPMS.RemoveRange(NEWPMS.WcfFTU_LineItem.Where(a => a.Token == token));
                    NEWPMS.RemoveRange(NEWPMS.WcfFTU_Tax.Where(a => a.Token == token));
                    NEWPMS.RemoveRange(NEWPMS.WcfFTU_Payment.Where(a => a.Token == token));
                    NEWPMS.RemoveRange(NEWPMS.WcfFTU_Company.Where(a => a.Token == token));
                    NEWPMS.SaveChanges();
                }
                return CONST_SUCCEED;
            }
            catch (Exception)
            {
                return CONST_FAILURE;
            }
        }

        /// <summary>
        /// 寫入轉檔記錄 (0:成功 1:失敗)
        /// </summary>
        public int FTU_insTransactionDatalog(WcfFTU_TransactionDatalog log)
        {
            // Only the status survives here; a duplicate FileName fails on the key and gives 1,
            // and the exception text is dropped.
            return insRows("FTU_insTransactionDatalog", log).ServiceStatus;
        }

        /// <summary>
        /// 查詢轉檔記錄 (0:已存在 1:不存在)
        /// </summary>
        public int FTU_qryTransactionDatalog(WcfFTU_TransactionDatalog log)
        {
            using (NEWPMSContainer NEWPMS = new NEWPMSContainer())
            {
                return NEWPMS.WcfFTU_TransactionDatalog.Any(a => a.FileName == log.FileName) ? CONST_SUCCEED : CONST_FAILURE;
            }
        }

        /// <summary>
        /// AddRange on plain objects makes EF Core resolve each object's entity type at runtime; an
        /// object of an unmapped type throws, and that error is caught like a database failure.
        /// </summary>
        private webapilib.ServiceResultStatus insRows(String serviceName, params object[] rows)
        {
            webapilib.ServiceResultStatus status = new webapilib.ServiceResultStatus() { ServiceName = serviceName, ServiceMessage = "", ServiceStatus = CONST_SUCCEED };
            try
            {
                using (NEWPMSContainer NEWPMS = new NEWPMSContainer())
                {
                    NEWPMS.AddRange(rows);
                    NEWPMS.SaveChanges();
                }
            }
            catch (Exception exp)
            {
                status.ServiceStatus = CONST_FAILURE;
                // GetBaseException reaches the innermost error, such as the database error beneath
                // EF Core's update exception, and ServiceName tells which insert it came from.
                status.ServiceMessage = exp.GetBaseException().Message;
            }
            return status;
        }
    }
}
