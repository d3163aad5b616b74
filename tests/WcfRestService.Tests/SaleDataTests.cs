/*
 * Posts XML sale uploads to uploadSaleData and checks the response code and the rows stored in the
 * six part tables under the returned Token. Sale builds a transaction with two line items, one
 * payment, a tax part and both headers, and injects the Company element so each test can vary that
 * part. RowsUnder counts rows per table in Tables order.
 */
using System.Xml.Linq;
using Xunit;

namespace WcfRestService.Tests;

public class SaleDataTests
{
    /// <summary>
    /// Response elements are in this data contract namespace, so every lookup must qualify its
    /// names with it.
    /// </summary>
    static readonly XNamespace Api = "http://schemas.datacontract.org/2004/07/webapilib";
    /// <summary>
    /// This order fixes the position of each count in RowsUnder's result.
    /// </summary>
    static readonly string[] Tables =
        { "WcfFTU_TransactionHeader", "WcfFTU_SalesHeader", "WcfFTU_LineItem", "WcfFTU_Tax", "WcfFTU_Payment", "WcfFTU_Company" };

    // One POS transaction as the service reads it (DataContract XML, members in alphabetical order).
    static string Sale(string no, string company) => $"""
        <TranDataSet xmlns="http://schemas.datacontract.org/2004/07/NEWPMSlib">
          {company}
          <LineItem>
            <LineItem><DifferenceForSpecialSale>5</DifferenceForSpecialSale><ItemCode>4710001</ItemCode><LineItemNo>1</LineItemNo><PromotionCodeForSpecialSale>P1</PromotionCodeForSpecialSale><TransactionNo>{no}</TransactionNo></LineItem>
            <LineItem><ItemCode>4710002</ItemCode><LineItemNo>2</LineItemNo><TransactionNo>{no}</TransactionNo></LineItem>
          </LineItem>
          <Payment><Amount>80</Amount><PaymentCode>01</PaymentCode><TransactionNo>{no}</TransactionNo></Payment>
          <SalesHeader><TotalAmount>80</TotalAmount><TransactionNo>{no}</TransactionNo></SalesHeader>
          <Tax><TaxAmount>4</TaxAmount><TaxCode>1</TaxCode></Tax>
          <TransactionHeader><StoreCode>S001</StoreCode><TerminalNo>01</TerminalNo><TransactionNo>{no}</TransactionNo></TransactionHeader>
        </TranDataSet>
        """;

    static XElement Upload(string no, string company) =>
        XElement.Parse(Site.Post("uploadSaleData", Sale(no, company), "application/xml"));

    /// <summary>
    /// Builds one SELECT of six scalar subqueries joined by concat_ws, all bound to the same $1
    /// token; a full upload with two line items gives "1,1,2,1,1,1".
    /// </summary>
    static string RowsUnder(string token) => (string)Site.Sql("SELECT concat_ws(',', "
        + string.Join(", ", Tables.Select(t => $"(SELECT count(*) FROM \"{t}\" WHERE \"Token\" = $1)")) + ")", token)!;

    [Fact]
    public void StoresEveryPartUnderOneToken()
    {
        // A GUID transaction number keeps this run's rows apart from earlier runs.
        var no = Guid.NewGuid().ToString("N");
        var answer = Upload(no, $"<Company><CompanyTaxIdNumber>12345675</CompanyTaxIdNumber><TransactionNo>{no}</TransactionNo></Company>");

        Assert.Equal("0000", answer.Element(Api + "ResCode")!.Value);
        Assert.Equal(no, answer.Element(Api + "TokenInfoSaleData")!.Element(Api + "TransactionNo")!.Value);
        var token = answer.Element(Api + "Token")!.Value;
        Assert.Equal("1,1,2,1,1,1", RowsUnder(token));
        Assert.Equal("5/P1", Site.Sql("""SELECT "DifferenceForSpecialSale" || '/' || "PromotionCodeForSpecialSale" FROM "WcfFTU_LineItem" WHERE "Token" = $1 AND "LineItemNo" = '1'""", token));
        // The uploaded Tax element has no TransactionNo, yet the stored row carries the sale's
        // number.
        Assert.Equal(no, Site.Sql("""SELECT "TransactionNo" FROM "WcfFTU_Tax" WHERE "Token" = $1""", token));
    }

    [Fact]
    public void PartThatCannotBeStoredFailsTheWholeTransaction()
    {
        // A Company part without TransactionNo makes insCompany fail; the zero counts show that
        // the parts saved before it are removed too.
        var answer = Upload(Guid.NewGuid().ToString("N"), "<Company><CompanyTaxIdNumber>12345675</CompanyTaxIdNumber></Company>");

        Assert.Equal("9998", answer.Element(Api + "ResCode")!.Value);
        Assert.StartsWith("insCompany:", answer.Element(Api + "TokenInfoSaleData")!.Element(Api + "Result")!.Value);
        Assert.Equal("0,0,0,0,0,0", RowsUnder(answer.Element(Api + "Token")!.Value));
    }

    [Fact]
    public void MissingPartIsAnError()
    {
        // An empty Company element leaves that part missing, which gives 9999 and no stored rows.
        var answer = Upload(Guid.NewGuid().ToString("N"), "");

        Assert.Equal("9999", answer.Element(Api + "ResCode")!.Value);
        Assert.Equal("0,0,0,0,0,0", RowsUnder(answer.Element(Api + "Token")!.Value));
    }
}
