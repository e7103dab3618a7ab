/*
 * Reads and updates email delivery report rows. The summary runs a SQL function through Dapper on
 * the context's own connection, using paging, count and property-summary statements built by the
 * Syncfusion adapter. Lookups and status updates go through Entity Framework. Each status update
 * picks the most recently sent matching report, then saves it. Two queries select reports still in
 * Sending: one joins them to job details and completed jobs in a date window, and the other takes
 * a bounded batch for retry.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using ZonedDateTime;
using Dapper;
using valdaRia.Domain.Core.ViewModels;
using valdaRia.Core.Domain.Models;

namespace valdaRia.Core.Data.Repository;

public class EmailDeliveryReportRepository : Repository<EmailDeliveryReport>, IEmailDeliveryReportRepository
{
    /// <summary>
    /// Retry selection only takes reports whose Message equals this exact text.
    /// </summary>
    private readonly string fixErrorMsg = "ไม่สามารถเชื่อมต่อได้";

    public EmailDeliveryReportRepository(ValdaRiaDbContext context) : base(context)
    {

    }

    /// <summary>
    /// The adapter returns the data page, count and property summary statements in that order, and
    /// all three run with the same parameters.
    /// </summary>
    public async Task<ListWithIndexOf<EmailDeliveryReportSummary>> GetEmailReportSummary(string companyCode, SyncfusionDataAdapterRequest adapterRequest, DateTime dateLimit)
    {
        var adapter = new SyncfusionDataAdapter<EmailDeliveryReportSummary>();
        var paging = new PagingViewModel(adapterRequest.Take, adapterRequest.Skip);

        string keyword = null;
        // Only the first search entry is used: its key becomes the keyword, and a Keyword field is
        // added to that entry before the statements are built.
        if (adapterRequest.Search?.Any() == true)
        {
            keyword = adapterRequest.Search[0].Key;
            adapterRequest.Search[0].Fields.Add("Keyword");
        }

        var statements = adapter.CreateSqlStatement($"dbo.EmailReportSummary(@companyCode, @keyword, @dateLimit, @dateEnd)", adapterRequest, out var parameters);
        // dateEnd is taken as the current zoned time when the call is made.
        parameters.AddDynamicParams(new { companyCode, keyword, dateLimit, dateEnd = ZonedDateTimeHelper.Now });

        IEnumerable<EmailDeliveryReportSummary> data = await Db.Database.GetDbConnection().QueryAsync<EmailDeliveryReportSummary>(statements[0], parameters);
        // Without RequiresCounts, the count is the number of rows on this page, not the total.
        var count = adapterRequest.RequiresCounts ? await Db.Database.GetDbConnection().QueryFirstOrDefaultAsync<int>(statements[1], parameters) : data.Count();
        var results = new ListWithIndexOf<EmailDeliveryReportSummary>(data, count, paging);

        // The third statement is queried only when a property summary is requested.
        if (!string.IsNullOrEmpty(adapterRequest.IncludePropertySummary))
        {
            results.PropertySummaries = await Db.Database.GetDbConnection().QueryAsync<PropertySummaryModel>(statements[2], parameters);
        }

        return results;
    }

    /// <summary>
    /// The email filter is added only when it is non-blank. Otherwise any recipient of the document
    /// matches, and the first row is returned untracked.
    /// </summary>
    public async Task<EmailDeliveryReport> GetReportByETaxNoAndDocumentNo(string eTaxNo, string documentNo, string email = null)
    {
        var p = PredicateBuilder.New<EmailDeliveryReport>(w => w.EtaxNo == eTaxNo && w.DocumentNo == documentNo);

        if (!string.IsNullOrWhiteSpace(email))
        {
            p = p.And(w => w.EmailAddress == email);
        }

        return await Db.EmailDeliveryReports.AsNoTrackingWithIdentityResolution().Where(p).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Matches on document only, whatever the recipient, and updates the report with the latest
    /// DateSent. Returns false when no row matches or when saving writes nothing. A null SendCount
    /// becomes 1 on Sending.
    /// </summary>
    public async Task<bool> UpdateEmailStatusReport(string eTaxNo, string documentNo, DeliveryStatus status, string message = "")
    {
        var report = await Db.EmailDeliveryReports.Where(c => c.EtaxNo == eTaxNo && c.DocumentNo == documentNo).OrderByDescending(c => c.DateSent).FirstOrDefaultAsync();

        if (report == null)
        {
            return false;
        }

        report.StatusId = (int)status;

        if (status == DeliveryStatus.Sending)
        {
            report.SendCount = report.SendCount.GetValueOrDefault() + 1;
        }

        // In this overload DateModified changes only when a message is given, unlike the recipient
        // overload, which always stamps it.
        if (!string.IsNullOrWhiteSpace(message))
        {
            report.Message = message;
            report.DateModified = ZonedDateTimeHelper.Now;
        }

        if (status == DeliveryStatus.Completed)
        {
            report.DateCompleted = ZonedDateTimeHelper.Now;
        }

        return await Db.SaveChangesAsync() > 0;
    }

    /// <summary>
    /// Same as the overload above but narrowed to one recipient.
    /// </summary>
    public async Task<bool> UpdateEmailStatusReport(string eTaxNo, string documentNo, string emailAddress, DeliveryStatus status, string message = "")
    {
        var report = await Db.EmailDeliveryReports.Where(c => c.EtaxNo == eTaxNo && c.DocumentNo == documentNo && c.EmailAddress == emailAddress).OrderByDescending(c => c.DateSent).FirstOrDefaultAsync();

        if (report == null)
        {
            return false;
        }

        report.StatusId = (int)status;
        // Stamping DateModified on every update keeps this report out of
        // GetEmailDeliveriesToRetryAsync until a later jobStartTime.
        report.DateModified = ZonedDateTimeHelper.Now;

        if (status == DeliveryStatus.Sending)
        {
            report.SendCount = report.SendCount.GetValueOrDefault() + 1;
        }

        if (!string.IsNullOrWhiteSpace(message))
        {
            report.Message = message;
        }

        if (status == DeliveryStatus.Completed)
        {
            report.DateCompleted = ZonedDateTimeHelper.Now;
        }

        return await Db.SaveChangesAsync() > 0;
    }

    public async Task<List<EmailDeliveryReportError>> GetEmailDeliveryReportErrorAsync(DateTime start, DateTime end)
    {
        // Joins a report to its document by EtaxNo and DocumentNo, and to its completed job by
        // EtaxNo.
        return await Db.EmailDeliveryReports.Where(c => c.StatusId == (int)DeliveryStatus.Sending)
            .Join(Db.JobTaskDetails, edr => new { edr.EtaxNo, edr.DocumentNo }, jtd => new { jtd.EtaxNo, jtd.DocumentNo }, (edr, jtd) => new EmailDeliveryReportError
            {
                EmailDeliveryReport = edr,
                JobTaskDetail = jtd,
            })
            .Join(Db.JobTasks.Where(w => w.StatusId == (int)JobTaskStatus.Complete && w.DateCreated > start && w.DateCreated < end), edr => edr.EmailDeliveryReport.EtaxNo, jt => jt.EtaxNo, (edr, jt) => new EmailDeliveryReportError
            {
                EmailDeliveryReport = edr.EmailDeliveryReport,
                JobTaskDetail = edr.JobTaskDetail,
                JobTask = jt
            })
            .ToListAsync();
    }

    /// <summary>
    /// Takes at most batchSize reports whose job detail is still Sending. Each must have been sent
    /// on or after startDate, carry fixErrorMsg, be unmodified since jobStartTime, and have a
    /// SendCount of 10 or less.
    /// </summary>
    public async Task<List<EmailDeliveryReport>> GetEmailDeliveriesToRetryAsync(int batchSize, DateTime startDate, DateTime jobStartTime)
    {
        return await Db.EmailDeliveryReports
                       .Include(i => i.JobTaskDetail)
                       .Where(i => i.JobTaskDetail.EmailStatusId == (int)DeliveryStatus.Sending && i.DateSent >= startDate && i.Message.Equals(fixErrorMsg) && (i.DateModified == null || i.DateModified < jobStartTime) && i.SendCount <= 10)
                       .Take(batchSize)
                       .ToListAsync();
    }
}
