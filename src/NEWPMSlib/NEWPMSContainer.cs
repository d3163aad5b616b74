/*
 * Maps the POS upload tables and a few reference tables to a PostgreSQL database through Entity
 * Framework Core, reading the connection string named NEWPMSContainer from the application
 * configuration. Each of the six WcfFTU_ entity types inherits one transaction part from
 * TranDataSet.cs and adds a MsgId row key and a Token that groups the rows of one upload. The
 * transfer log is keyed by file name. The three reference tables are keyless, so this context can
 * query them but cannot insert, update or track their rows. mainfunc opens a new context for each
 * operation.
 */
using System;
using System.Configuration;
using Microsoft.EntityFrameworkCore;

namespace NEWPMSlib
{
    /// <summary>
    /// NEWPMS 資料庫 (連線字串 NEWPMSContainer)
    /// </summary>
    public class NEWPMSContainer : DbContext
    {
        /// <summary>
        /// Each of these sets holds one part of an uploaded transaction, and FTU_delTransactionData
        /// clears all six by Token.
        /// </summary>
        public DbSet<WcfFTU_TransactionHeader> WcfFTU_TransactionHeader { get; set; }
        public DbSet<WcfFTU_SalesHeader> WcfFTU_SalesHeader { get; set; }
        public DbSet<WcfFTU_LineItem> WcfFTU_LineItem { get; set; }
        public DbSet<WcfFTU_Tax> WcfFTU_Tax { get; set; }
        public DbSet<WcfFTU_Payment> WcfFTU_Payment { get; set; }
        public DbSet<WcfFTU_Company> WcfFTU_Company { get; set; }
        public DbSet<WcfFTU_TransactionDatalog> WcfFTU_TransactionDatalog { get; set; }
        public DbSet<LineNotify> LineNotify { get; set; }
        public DbSet<LINE_pos> LINE_pos { get; set; }
        public DbSet<vPOS_storedat> vPOS_storedat { get; set; }

        /// <summary>
        /// EF Core runs this when the context is first used; if the NEWPMSContainer entry is absent
        /// from configuration, the indexer returns null and reading ConnectionString throws.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings["NEWPMSContainer"].ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // MsgId is the key of every part table, so each line item row of one upload needs its
            // own MsgId; two added rows with the same key are rejected.
            modelBuilder.Entity<WcfFTU_TransactionHeader>().HasKey(a => a.MsgId);
            modelBuilder.Entity<WcfFTU_SalesHeader>().HasKey(a => a.MsgId);
            modelBuilder.Entity<WcfFTU_LineItem>().HasKey(a => a.MsgId);
            modelBuilder.Entity<WcfFTU_Tax>().HasKey(a => a.MsgId);
            modelBuilder.Entity<WcfFTU_Payment>().HasKey(a => a.MsgId);
            modelBuilder.Entity<WcfFTU_Company>().HasKey(a => a.MsgId);
            // With FileName as the key, logging the same file twice fails at SaveChanges, which
            // FTU_insTransactionDatalog reports as status 1.
            modelBuilder.Entity<WcfFTU_TransactionDatalog>().HasKey(a => a.FileName);
            // Keyless entities can be read but not saved through this context.
            modelBuilder.Entity<LineNotify>().HasNoKey();
            modelBuilder.Entity<LINE_pos>().HasNoKey();
            modelBuilder.Entity<vPOS_storedat>().HasNoKey();
        }
    }

    /// <summary>
    /// MsgId identifies the row and Token ties it to the other parts of the same upload.
    /// </summary>
    public class WcfFTU_TransactionHeader : TransactionHeader
    {
        public string MsgId { get; set; }
        public string Token { get; set; }
    }

    public class WcfFTU_SalesHeader : SalesHeader
    {
        public string MsgId { get; set; }
        public string Token { get; set; }
    }

    public class WcfFTU_LineItem : LineItem
    {
        public string MsgId { get; set; }
        public string Token { get; set; }
    }

    public class WcfFTU_Tax : Tax
    {
        public string MsgId { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// The Tax base class has no TransactionNo, so this table adds one; the shown tests find
        /// the sale's number stored here even though the uploaded Tax element lacks it.
        /// </summary>
        public string TransactionNo { get; set; }
    }

    public class WcfFTU_Payment : Payment
    {
        public string MsgId { get; set; }
        public string Token { get; set; }
    }

    public class WcfFTU_Company : Company
    {
        public string MsgId { get; set; }
        public string Token { get; set; }
    }

    /// <summary>
    /// 轉檔記錄Log: POS已轉檔的檔案名稱
    /// </summary>
    public class WcfFTU_TransactionDatalog
    {
        /// <summary>
        /// This is the primary key, so it holds at most one row per file name.
        /// </summary>
        public string FileName { get; set; }
    }

    /// <summary>
    /// LINE通報的收件人 (LINE Notify access_token)
    /// </summary>
    public class LineNotify
    {
        /// <summary>
        /// access_token is the bearer token sent for this recipient, and Client_ID selects which
        /// recipients receive an alert.
        /// </summary>
        public string access_token { get; set; }
        public string authorize_code { get; set; }
        public string Client_ID { get; set; }
        public string CREATE_ID { get; set; }
        public DateTime CREATE_DT { get; set; }
    }

    /// <summary>
    /// POS訊息定義
    /// </summary>
    public class LINE_pos
    {
        public string MsgId { get; set; }
        public string Client_ID { get; set; }
        /// <summary>
        /// Code is matched against the alert request's Code, and CodeName becomes the message name
        /// line of the alert text, for example E900 giving 印表機缺紙.
        /// </summary>
        public string Code { get; set; }
        public string CodeName { get; set; }
        public string REMARK { get; set; }
        public string CREATE_ID { get; set; }
        public DateTime CREATE_DT { get; set; }
    }

    /// <summary>
    /// 門市資料
    /// </summary>
    public class vPOS_storedat
    {
        public string MsgId { get; set; }
        /// <summary>
        /// NO_STORE is matched against the request's store number, and NM_STORE is shown after it,
        /// as in S900(測試門市).
        /// </summary>
        public string NO_STORE { get; set; }
        public string NM_STORE { get; set; }
        public string KEY_TEXT { get; set; }
    }
}
