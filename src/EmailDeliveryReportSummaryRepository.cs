/*
 * Reads email delivery rows for one company sent on or after a cutoff, and returns them either as
 * counts per status or as an itemised list. Both queries filter the same view, inner-join it to
 * the company table for the company name and honour the caller's cancellation token. Neither
 * method keeps state beyond the shared context.
 */
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Domain.Core.Models;
using valdaRia.Core.Domain.ViewModels.Emails;
using valdaRia.Core.Domain.Models.Enums;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository
{
    public class EmailDeliveryReportSummaryRepository : IEmailDeliveryReportSummaryRepository
    {
        /// <summary>
        /// The caller supplies this context, and this class never disposes it.
        /// </summary>
        private readonly ValdaRiaDbContext _context;

        public EmailDeliveryReportSummaryRepository(ValdaRiaDbContext context)
        {
            _context = context;
        }

        public async Task<List<EmailDeliverySummaryReportViewModel>> GetEmailReportSummary(string companyCode, DateTime dateLimit, CancellationToken cancellationToken)
        {
            // The cutoff is inclusive, and rows with status 9999 are left out of every count.
            var query = _context.VwEmailDeliveryReports
                .Where(report => report.CompanyCode == companyCode
                    && report.DateSent >= dateLimit
                    && report.StatusId != 9999);

            // The inner join drops report rows that have no matching company, and a company code
            // listed twice in Companies would count each report twice. Rows are grouped by status
            // alone: for example, three rows with status 1 and two with status 2 give two entries,
            // with Qty 3 and 2. Company fields and Message come from each group's first row, which
            // has no set order, so differing messages collapse to one.
            var result = await query
                .Join(_context.Companies
                    , report => report.CompanyCode
                    , company => company.CompanyCode
                    , (report , company) => new { Report = report , Company = company })
                .Select(x => new EmailDeliveryReportViewModel
                {
                    CompanyCode = x.Company.CompanyCode,
                    CompanyName = x.Company.CompanyName,
                    StatusId = x.Report.StatusId,
                    Message = x.Report.Message
                })
                .GroupBy(r => r.StatusId)
                .Select(g => new EmailDeliverySummaryReportViewModel
                {
                    CompanyCode = g.First().CompanyCode,
                    CompanyName = g.First().CompanyName,
                    StatusId = g.Key,
                    Message = g.First().Message,
                    Qty = g.Count(),
                })
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            // When no rows match, the result is an empty list rather than null.
            return result;
        }

        public async Task<List<EmailDeliveryReportViewModel>> GetEmailReportDetail(string companyCode, DateTime dateLimit, CancellationToken cancellationToken)
        {
            // Uses the summary's filter and also drops rows in the Completed status, so only
            // deliveries not yet completed are listed.
            var query = _context.VwEmailDeliveryReports
                .Where(report => report.CompanyCode == companyCode
                    && report.DateSent >= dateLimit
                    && report.StatusId != 9999
                    && report.StatusId != (int)DeliveryStatus.Completed);

            // CompanyCode is taken from the report row and CompanyName from the joined company.
            // Results are sorted by DateSent, oldest first.
            var result = await query.Join(_context.Companies
                    , report => report.CompanyCode
                    , company => company.CompanyCode
                    , (report , company) => new { Report = report , Company = company })
                .Select(x => new EmailDeliveryReportViewModel
                {
                    JobOrderNo = x.Report.JobOrderNo,
                    ConversationId = x.Report.ConversationId,
                    EtaxNo = x.Report.EtaxNo,
                    CompanyCode = x.Report.CompanyCode,
                    CompanyName = x.Company.CompanyName,
                    ProductCode = x.Report.ProductCode,
                    TemplateNo = x.Report.TemplateNo,
                    DocumentNo = x.Report.DocumentNo,
                    EmailAddress = x.Report.EmailAddress,
                    EmailTemplateId = x.Report.EmailTemplateId,
                    StatusId = x.Report.StatusId,
                    Message = x.Report.Message,
                    DateSent = x.Report.DateSent,
                    DateModified = x.Report.DateModified,
                    DateCompleted = x.Report.DateCompleted,
                    BuyerNo = x.Report.BuyerNo,
                    BuyerTaxNo = x.Report.BuyerTaxNo,
                    BuyerName = x.Report.BuyerName,
                })
                .OrderBy(r => r.DateSent)
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            return result;
        }
    }
}
