/*
 * Reads job task detail records for grid pages, report exports and document searches, and removes
 * imported documents that are already stored. Grid methods hand a table-valued function, view or
 * stored procedure to the query-option extensions, which run the paging. The export and search
 * methods run Dapper or EF Core queries directly, then finish filtering or mapping in memory.
 * Several queries count a record as live when its status is below Cancelled or equal to Completed.
 * The class keeps no state between calls apart from the injected context and helpers.
 */
using System.Data;
using System.Globalization;
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using LinqKit;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using ZonedDateTime;
using valdaRia.Core.Domain.ViewModels.OutBoundModel;
using Newtonsoft.Json;

namespace valdaRia.Core.Data.Repository;

/// <summary>
/// The context is also handed to the base repository, whose Db member the SQL-text grid methods
/// use. The other constructor parameters are captured for the methods below.
/// </summary>
public class JobTaskDetailV2Repository(
    ValdaRiaDbContext context,
    IJobTaskDetailItemRepository jobTaskDetailItemRepository,
    IMapper mapper,
    IStoreProcedureRepository storeProcedureRepository)
    : Repository<JobTaskDetail>(context), IJobTaskDetailV2Repository
{
    public Task<MuiDataGridResponse<JobTaskDetailSummary>> GetByTaskNo(string eTaxNo, MuiDataGridQueryOption request,
        string? companyCode = null, DateTime dateLimit = new())
    {
        var range = string.Empty;
        // Single quotes are doubled because these values are spliced into SQL text, not bound as
        // parameters. A null value is interpolated as nothing, leaving empty quotes in the call.
        var safeTaxNo = eTaxNo?.Replace("'", "''");
        var safeCompanyCode = companyCode?.Replace("'", "''");
        return request
            .CreateSqlStatement<JobTaskDetailSummary>($"dbo.TvfJobTaskDetails('{safeTaxNo}', '{safeCompanyCode}', '{dateLimit:yyy-MM-dd}', '{range}')",
                "DocumentNo", distinct: false, whereCondition: "")
            .ToMuiDataGridResponseAsync<JobTaskDetailSummary>(Db, request);
    }

    public Task<MuiDataGridResponse<ReportJobTaskDaily>> GetJobTaskDetailsForDate(
        string companyCode,
        string productCode,
        string templateNo,
        string dateString,
        MuiDataGridQueryOption query
    )
    {
        // Only the exact dd-MM-yyyy shape is accepted. Input such as 5-3-2024 or 2024-03-05 throws
        // before any database work.
        if (!DateTime.TryParseExact( dateString, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            throw new ArgumentException("Invalid date format. Please use dd-MM-yyyy format.");
        }

        var param = new DynamicParameters();
        param.Add("@CompanyCode", companyCode, DbType.String);
        param.Add("@Page", query.Page, DbType.Int32);
        param.Add("@PageSize", query.PageSize, DbType.Int32);
        param.Add("@DateStart", date, DbType.DateTime2);
        // The window covers the whole day. For 05-03-2024 it runs from 2024-03-05 00:00:00.000 to
        // 2024-03-05 23:59:59.999.
        param.Add("@DateEnd", date.AddDays(1).AddMilliseconds(-1), DbType.DateTime2);
        param.Add("@ProductCode", productCode, DbType.String);
        param.Add("@TemplateNo", templateNo, DbType.String);

        // Only the first sort entry is passed. With no sort entries, the procedure gets no sort
        // parameters at all.
        if (query.SortModel.Count > 0)
        {
            param.Add("@SortBy", query.SortModel[0].Field, DbType.String);
            param.Add("@SortOrder", query.SortModel[0].Sort, DbType.String);
        }

        // Only the first quick-filter value becomes the keyword.
        if (query.FilterModel.QuickFilterValues.Length > 0)
        {
            param.Add("@Keyword", query.FilterModel.QuickFilterValues[0], DbType.String);
        }

        return query.CreateProcedureStatement<ReportJobTaskDaily>("[dbo].[DataGrid_DailyReport]", param)
            .ToMuiDataGridResponseAsync(context, query);
    }

    public async Task<List<JobTaskDetailSummary>?> GetJobDetailReportSummaryXlsx(string companyCode, string etaxNo,
        ReportQueryXlsx request)
    {
        // An unknown company code yields null, not an empty list, so callers can tell the two
        // cases apart.
        var company = await context.Companies.FirstOrDefaultAsync(c => c.CompanyCode == companyCode);
        if (company is null)
        {
            return null;
        }

        // This changes the caller's request object. After the call, its dates hold the company's
        // creation date and the current zoned time.
        request.StartDate = company.DateCreated;
        request.EndDate = ZonedDateTimeHelper.Now;

        var query = "SELECT * FROM dbo.TvfJobTaskDetails(@EtaxNo, @CompanyCode,@DateLimit, @Keyword )";
        var param = new DynamicParameters();
        param.Add("@EtaxNo", etaxNo);
        param.Add("@CompanyCode", companyCode);
        param.Add("@Keyword", request.Keyword);
        // The start date just assigned from the company is sent as a yyyy-MM-dd string for the
        // date limit.
        param.Add("@DateLimit", request.StartDate.Value.ToString("yyyy-MM-dd"));
        var result = (await context.Database
            .GetDbConnection()
            .QueryAsync<JobTaskDetailSummary>(query, param)).ToList();

        // The status filters run in memory after the whole function result is loaded. Each filter
        // applies only when its array is non-empty, and a row must match one value in every
        // supplied array. For example, TransferRdStatus [A,B] with PdfStatus [C] keeps rows that
        // have A or B and also C.
        if (request.TransferRdStatus?.Length > 0)
        {
            result = result.Where(c => request.TransferRdStatus.Contains(c.TransferRdStatus)).ToList();
        }

        if (request.SmsDeliveryStatus?.Length > 0)
        {
            result = result.Where(c => request.SmsDeliveryStatus.Contains(c.SmsDeliveryStatus)).ToList();
        }

        if (request.EmailDeliveryStatus?.Length > 0)
        {
            result = result.Where(c => request.EmailDeliveryStatus.Contains(c.EmailDeliveryStatus)).ToList();
        }

        if (request.XmlStatus?.Length > 0)
        {
            result = result.Where(c => request.XmlStatus.Contains(c.XmlStatus)).ToList();
        }

        if (request.PdfStatus?.Length > 0)
        {
            result = result.Where(c => request.PdfStatus.Contains(c.PdfStatus)).ToList();
        }

        return result;
    }

    public async Task<List<ReportJobTaskDetailWithCancelHistory>> GetJobTaskByDateDocumentAsync(string companyCode,DateTime startDate, DateTime endDate)
    {
        // The stored-procedure repository does all the work; nothing is added here.
        return await storeProcedureRepository.GetReportJobTaskDetailWithCancelHistoriesAsync(companyCode, startDate, endDate);
    }

    public async Task<List<JobTaskDetailDto>?> GetLatestJobTaskDetailsByDocumentNo(string companyCode,
        DocumentSearchRequest request)

    {
        // Both the seller tax number and the document number are required. If either is missing,
        // the method returns null without querying.
        if (string.IsNullOrEmpty(request.SellerTaxNo) || string.IsNullOrEmpty(request.DocumentNo))
        {
            return null;
        }

        // Each condition below is composed onto this query, which does not run until the Take(50)
        // list is fetched.
        var taskDetails = context.JobTaskDetails
            .Where(j => j.CompanyCode == companyCode
                        && j.SellerTaxNo == request.SellerTaxNo
                        && (j.StatusId < (int)JobStatus.Cancelled
                            || j.StatusId
                            == (int)JobStatus.Completed))
            .AsQueryable();

        // A partial search matches any document number containing the text, so 001 matches
        // INV-0012. An exact search needs equality.
        if (!request.SearchExact)
        {
            taskDetails = taskDetails.Where(j => j.DocumentNo.Contains(request.DocumentNo));
        }
        else
        {
            taskDetails = taskDetails.Where(j => j.DocumentNo == request.DocumentNo);
        }

        if (!string.IsNullOrEmpty(request.DocumentType))
        {
            taskDetails = taskDetails.Where(j => j.DocumentType == request.DocumentType);
        }

        if (request.ReferByTIV)
        {
            // This limit to three type codes stacks with any DocumentType filter above. A
            // different DocumentType combined with this flag therefore returns nothing.
            taskDetails = taskDetails.Where(j => j.DocumentType == "T01" || j.DocumentType == "T05" || j.DocumentType == "T06");
        }

        if (request.ExcludeReferredDocument)
        {
            // The referenced numbers are loaded into memory first, then sent back as a list for
            // the exclusion filter. This lookup uses the same company, seller and status rules but
            // ignores the other filters.
            var referencedDocumentNos = await context.JobTaskDetails
                .Where(j => j.CompanyCode == companyCode
                            && j.SellerTaxNo == request.SellerTaxNo
                            && j.RefDocumentNo != null
                            && (j.StatusId < (int)JobStatus.Cancelled
                                || j.StatusId
                                == (int)JobStatus.Completed))
                .Select(jd => jd.RefDocumentNo)
                .Distinct()
                .ToListAsync();

            taskDetails = taskDetails.Where(j => !referencedDocumentNos.Contains(j.DocumentNo));
        }

        // Select the latest task detail for each original document number
        var latestDates = taskDetails
            .GroupBy(j => j.DocumentNo)
            .Select(g => new
            {
                DocumentNo = g.Key,
                LatestDate = g.Max(x => x.DateCreated)
            });

        // Joining on document number and creation time keeps the newest row per number. If several
        // rows share that newest time, all of them are kept.
        var latestTaskDetails = taskDetails
            .Join(latestDates,
                j => new { j.DocumentNo, DateCreated = j.DateCreated },
                g => new { g.DocumentNo, DateCreated = g.LatestDate },
                (j, g) => j)
            .OrderByDescending(j => j.DateCreated);

        // At most 50 rows are returned, newest first.
        var result = await latestTaskDetails.Take(50).ToListAsync();

        var dtos = new List<JobTaskDetailDto>();
        foreach (var jobTaskDetail in result)
        {
            var dto = mapper.Map<JobTaskDetailDto>(jobTaskDetail);
            // Items are loaded with one repository call per result, so this can mean up to 50
            // extra calls.
            if (request.IncludeItems)
            {
                var detailItems =
                    await jobTaskDetailItemRepository.GetJobTaskDetailItemsAsync(jobTaskDetail.EtaxNo,
                        jobTaskDetail.DocumentNo, jobTaskDetail.CompanyCode);

                dto.JobTaskDetailItems = detailItems.ToList();
            }

            dtos.Add(dto);
        }

        return dtos;
    }

    public Task<MuiDataGridResponse<ReportJobTaskDetailCount>> GetReportJobTaskDetailCount(string companyCode,
        MuiDataGridQueryOption query)
    {
        // Quotes are doubled because the company code is concatenated straight into the where
        // condition text.
        var safeCompanyCode = companyCode?.Replace("'", "''");
        return query.CreateSqlStatement<ReportJobTaskDetailCount>("[dbo].[vwJobTaskDetailCount]", "CompanyCode", distinct: false,
            whereCondition: "CompanyCode = '" + safeCompanyCode + "'").ToMuiDataGridResponseAsync(Db, query);
    }

    public async Task<DataImportModel> RemoveExistedDocument(string? companyCode, DataImportModel? model)
    {
        // Delivery models whose first document shares an Id and TypeCode are merged into one
        // model. It keeps the first model's fields, header and details but joins the ExcelMetadata
        // of every model in the group. For example, three rows for INV1/388 become one with three
        // metadata entries. Every model needs at least one document, since Documents[0] is read.
        model.DeliveryModels = model.DeliveryModels
            .GroupBy(it => new { it.Documents[0].Header.ExchangedDocument.Id, it.Documents[0].Header.ExchangedDocument.TypeCode })
            .Select(g => new DeliveryModel
            {
                eTaxNo = g.First().eTaxNo,
                DeliveryInfo = g.First().DeliveryInfo,
                RefDocumentNo = g.First().RefDocumentNo,
                Documents =
                [
                    new()
                    {
                        Header = g.First().Documents[0].Header,
                        Details = g.First().Documents[0].Details,
                        ExcelMetadata = g.SelectMany(it => it.Documents[0].ExcelMetadata).ToList()
                    }
                ]
            })
            .ToList();

        // Each document pair adds one OR branch. The branches are then ANDed with the company and
        // status conditions, so the database returns only pairs already stored.
        var docPredicate = PredicateBuilder.New<JobTaskDetail>();
        model.DeliveryModels.SelectMany(it => it.Documents)
            .ForEach(doc => docPredicate = docPredicate.Or(p =>
                p.DocumentNo == doc.Header.ExchangedDocument.Id &&
                p.DocumentType == doc.Header.ExchangedDocument.TypeCode));

        var predicate = PredicateBuilder.New<JobTaskDetail>(d => d.CompanyCode == companyCode
                                                                 && (d.StatusId < (int)JobStatus.Cancelled
                                                                     || d.StatusId == (int)JobStatus.Completed));
        predicate = predicate.And(docPredicate);


        var existedDocument = await context.JobTaskDetails
            .AsNoTracking()
            .Where(predicate)
            .Select(p => new { p.DocumentNo ,p.DocumentType})
            .Distinct()
            .ToListAsync();

        // A document is dropped when a stored pair matches both its number and its type. A model
        // left with no documents is removed entirely.
        model.DeliveryModels = model.DeliveryModels
            .Select(it => new DeliveryModel
            {
                eTaxNo = it.eTaxNo,
                DeliveryInfo = it.DeliveryInfo,
                RefDocumentNo = it.RefDocumentNo,
                Documents = it.Documents
                    .Where(it => existedDocument.All(doc => doc.DocumentNo != it.Header.ExchangedDocument.Id
                                                            || doc.DocumentType != it.Header.ExchangedDocument.TypeCode))
                    .ToList()
            }).Where(it => it.Documents.Count > 0).ToList();
        // The same model instance comes back with its DeliveryModels list replaced.
        return model;
    }
}
