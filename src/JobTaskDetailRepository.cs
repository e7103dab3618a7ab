/*
 * Reads and updates JobTaskDetail rows, which are keyed by combinations of e-tax job number,
 * document number, company code, product code, template number and conversation id. Simple lookups
 * and status updates go through Entity Framework Core on the repository's DbSet and context. Grid
 * and summary reads go through Dapper on the context's database connection, using SQL built by the
 * Syncfusion and MUI data-grid helpers. Some update methods only change tracked entities, so the
 * caller must save the context afterwards; others write straight to the database with raw SQL. The
 * duplicate checks look for clashes both inside an incoming batch and against existing rows that
 * are still live or completed.
 */
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository
{
    public class JobTaskDetailRepository : Repository<JobTaskDetail>, IJobTaskDetailRepository
    {
        /// <summary>
        /// Kept alongside the base repository's context; some methods query through this field and
        /// others through the base class's Db and DbSet.
        /// </summary>
        private readonly ValdaRiaDbContext _context;
        private readonly ILogger<JobTaskDetailRepository> _logger;

        public JobTaskDetailRepository(
             ValdaRiaDbContext context,
            ILogger<JobTaskDetailRepository> logger) : base(context)
        {
            _context = context;
            _logger = logger;
        }

        /// <summary>
        /// Returns a tracked entity, so changes the caller makes to it are saved by a later
        /// SaveChanges; null when no row has this conversation id.
        /// </summary>
        public Task<JobTaskDetail> GetByKey(string conversationId)
        {
            return DbSet.FirstOrDefaultAsync(f =>
                      f.ConversationId == conversationId);
        }

        public Task<JobTaskDetail> GetByDocumentNoAsync(string documentNo)
        {
            // Several rows can share a document number, so ordering by DateCreated descending
            // returns the newest one, loaded with its items and untracked.
            return DbSet.AsNoTracking().Where(w => w.DocumentNo == documentNo).Include(i => i.JobTaskDetailItems).OrderByDescending(d => d.DateCreated).FirstOrDefaultAsync();
        }

        public Task<JobTaskDetail> GetByDocumentNoAsync(string documentNo, string companyCode)
        {
            // Has no ordering and no Include, so when a company has more than one row with this
            // number, which row comes back is not fixed, and its items are not loaded.
            return DbSet.AsNoTracking().Where(w => w.DocumentNo == documentNo && w.CompanyCode == companyCode).FirstOrDefaultAsync();
        }

        public Task<JobTaskDetail> GetByKey(string eTaxNo, string documentNo)
        {
            return DbSet.FirstOrDefaultAsync(f =>
                      f.EtaxNo == eTaxNo && f.DocumentNo == documentNo);
        }

        public Task<JobTaskDetail> GetByKey(string eTaxNo, string documentNo, string companyCode)
        {
            return DbSet.FirstOrDefaultAsync(f =>
                      f.EtaxNo == eTaxNo && f.DocumentNo == documentNo && f.CompanyCode == companyCode);
        }

        public Task<JobTaskDetail> GetByKey(string companyCode, string productCode, string templateNo, string documentNo, string conversationId)
        {
            return DbSet.FirstOrDefaultAsync(f =>
                      f.CompanyCode == companyCode && f.ProductCode == productCode
               && f.TemplateNo == templateNo && f.DocumentNo == documentNo && f.ConversationId == conversationId);
        }

        public Task<List<JobTaskDetail>> GetByTaskNo(string eTaxNo)
        {
            return DbSet.AsNoTracking().Where(w => w.EtaxNo == eTaxNo).ToListAsync();
        }

        /// <summary>
        /// Serves a Syncfusion grid from the table-valued function, returning one page of
        /// summaries, a total count, and optional property summaries.
        /// </summary>
        public async Task<ListWithIndexOf<JobTaskDetailSummary>> GetByTaskNo(string eTaxNo, SyncfusionDataAdapterRequest adapterRequest, string? companyCode = null, DateTime dateLimit = default)
        {
            var adapter = new SyncfusionDataAdapter<JobTaskDetailSummary>();
            var paging = new PagingViewModel(adapterRequest.Take, adapterRequest.Skip);
            string? keyword = null;
            // Only the first search entry is used. Its key becomes the function's keyword
            // argument, and "keyword" is added to its field list once, so the adapter treats it as
            // a searched column.
            if (adapterRequest.Search?.Any() == true)
            {
                keyword = adapterRequest.Search[0].Key;
                if (!string.IsNullOrEmpty(keyword))
                {
                    if (!adapterRequest.Search[0].Fields.Contains("keyword"))
                    {
                        adapterRequest.Search[0].Fields.Add("keyword");
                    }
                }
            }

            // Judging by how it is used below, the adapter returns the page query at index 0, the
            // count query at index 1 and the property-summary query at index 2, all sharing the
            // same parameters.
            var statements = adapter.CreateSqlStatement("dbo.TvfJobTaskDetails(@eTaxNo, @companyCode, @dateLimit, @keyword)", adapterRequest, out var parameters);

            // Adds the function arguments to the parameters the adapter already bound for filters
            // and paging. A null companyCode or keyword, and a default dateLimit, go to the function
            // as SQL NULL, so no limit applies; DateTime.MinValue is out of a datetime's range.
            parameters.AddDynamicParams(new { eTaxNo, companyCode, dateLimit = dateLimit == default ? (DateTime?)null : dateLimit, keyword });
            // Runs the page query on the context's connection through Dapper, bypassing EF change
            // tracking.
            var result = await _context.Database.GetDbConnection().QueryAsync<JobTaskDetailSummary>(statements[0], parameters);

            int totalCount;
            if (adapterRequest.RequiresCounts)
            {
                totalCount = await _context.Database.GetDbConnection().QueryFirstOrDefaultAsync<int>(statements[1], parameters);
            }
            else
            {
                // Without a count request, the total is just the number of rows on this page. For
                // example, Take 20 with 7 rows returned gives a total of 7, not the full table
                // size.
                totalCount = result.Count();
            }

            var results = new ListWithIndexOf<JobTaskDetailSummary>(result, totalCount, paging);
            if (!string.IsNullOrEmpty(adapterRequest.IncludePropertySummary))
            {
                results.PropertySummaries = await _context.Database.GetDbConnection().QueryAsync<PropertySummaryModel>(statements[2], parameters);
            }

            return results;
        }

        public Task<VwJobTaskDetailHistory> GetTaskDetail(string eTaxNo, string documentNo, string? companyCode = null)
        {
            // A null companyCode is sent as an empty string, so the query matches only rows whose
            // CompanyCode is empty, not every company.
            return _context.Database.GetDbConnection().QueryFirstOrDefaultAsync<VwJobTaskDetailHistory>("SELECT * FROM dbo.vwJobTaskDetailHistory WHERE ETaxNo = @eTaxNo AND DocumentNo = @documentNo AND CompanyCode = @companyCode", new { eTaxNo, documentNo, companyCode = companyCode ?? string.Empty });
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the status test means Generated &lt;= StatusId
        /// &lt; Cancelled, or StatusId == Completed. Rows must also have an address and no email
        /// status yet. The entities are tracked, so the sender can record the outcome and save.
        /// </summary>
        public Task<List<JobTaskDetail>> GetForSendEmailByTaskNo(string eTaxNo)
        {
            return DbSet.Where(w =>
                                w.EtaxNo == eTaxNo &&
                                (w.StatusId >= (int)JobStatus.Generated && w.StatusId < (int)JobStatus.Cancelled || w.StatusId == (int)JobStatus.Completed) &&
                                w.EmailAddress1 != null
                                &&  w.EmailStatusId == null).ToListAsync();
        }

        /// <summary>
        /// Uses the same status window as the email query, but needs an SMS number and no SMS
        /// status yet.
        /// </summary>
        public Task<List<JobTaskDetail>> GetForSendSmsByTaskNo(string eTaxNo)
        {
            return DbSet.Where(w =>
                                w.EtaxNo == eTaxNo &&
                                (w.StatusId >= (int)JobStatus.Generated && w.StatusId < (int)JobStatus.Cancelled || w.StatusId == (int)JobStatus.Completed) &&
                                w.SmstelNo != null
                                && w.SmsstatusId == null).ToListAsync();
        }

        public Task<bool> IsDocumentExistByCodeAsync(string documentCode, string companyCode, string productCode, string templateNo)
        {
            return DbSet.AsNoTracking().AnyAsync(a => a.DocumentNo == documentCode
            && a.CompanyCode == companyCode
            && a.ProductCode == productCode
            && a.TemplateNo == templateNo);
        }

        public Task<bool> IsDocumentSentByCodeAsync(string documentCode, string companyCode, string productCode, string templateNo)
        {
            // True only if a matching row has an RD status set to anything other than Signed; a
            // null RD status does not count as sent.
            return DbSet.AsNoTracking().AnyAsync(a => a.DocumentNo == documentCode
            && a.CompanyCode == companyCode
            && a.ProductCode == productCode
            && a.TemplateNo == templateNo
            && a.RdstatusId != null && a.RdstatusId != (int)TransferRdStatus.Signed);
        }

        /// <summary>
        /// Sets RdstatusId to Signed on matching rows that have no RD status yet. It does not call
        /// SaveChanges, so nothing is written until the caller saves the context.
        /// </summary>
        public async Task UpdateStatusToReviseByDocumentNo(string documentNo, string companyCode, string productCode, string templateNo)
        {
            var jobs = await Db.JobTaskDetails.Where(c => c.DocumentNo == documentNo && c.RdstatusId == null
            && c.CompanyCode == companyCode
            && c.ProductCode == productCode
            && c.TemplateNo == templateNo).ToListAsync();
            foreach (var job in jobs)
            {
                job.RdstatusId = (int)TransferRdStatus.Signed;
            }
        }

        public async Task<List<JobTaskDetail>> GetJobEmailFailByCompanyCodeAndDate(string companyCode, DateTime dateStart, DateTime dateEnd)
        {
            // Picks rows whose document date falls inside the inclusive range and whose email
            // status is Blacklist.
            var jobs = await Db.JobTaskDetails.AsNoTracking().Where(x => x.CompanyCode == companyCode && x.DateDocument >= dateStart && x.DateDocument <= dateEnd && x.EmailStatusId == (int)DeliveryStatus.Blacklist).ToListAsync();
            // ToListAsync already yields an empty list when nothing matches, so the caller always
            // receives a list.
            return jobs.Any() ? jobs : Enumerable.Empty<JobTaskDetail>().ToList();
        }

        public async Task<List<JobTaskDetail>> GetJobSmsFailByCompanyCodeAndDate(string companyCode, DateTime dateStart, DateTime dateEnd)
        {
            var jobs = await Db.JobTaskDetails.AsNoTracking().Where(x => x.CompanyCode == companyCode && x.DateDocument >= dateStart && x.DateDocument <= dateEnd && x.SmsstatusId == (int)DeliveryStatus.Blacklist).ToListAsync();
            return jobs.Any() ? jobs : Enumerable.Empty<JobTaskDetail>().ToList();
        }

        /// <summary>
        /// Loads every row of the job through a tracked query, sets each StatusId, and saves them
        /// all in one SaveChanges.
        /// </summary>
        public async Task<bool> UpdateJobStatusByJobNo(string eTaxNo, valdaRia.Core.Domain.Models.Enums.JobStatus status)
        {
            var jobDocuments = Db.JobTaskDetails.Where(c => c.EtaxNo == eTaxNo);

            foreach (var doc in jobDocuments)
            {
                doc.StatusId = (int)status;
            }

            await base.Db.SaveChangesAsync();

            // Returns true whether or not any row matched the job number.
            return true;
        }

        public async Task<bool> UpdateEmailStatusReport(string eTaxNo, string documentNo, DeliveryStatus status)
        {
            // Takes the first row with this job and document number; returns false without saving
            // when there is none.
            var jobDocuments = await _context.JobTaskDetails.FirstOrDefaultAsync(c => c.EtaxNo == eTaxNo && c.DocumentNo == documentNo);
            if (jobDocuments is null)
            {
                return false;
            }
            jobDocuments.EmailStatusId = (int?)status;
            // Update marks the whole entity as modified, so SaveChanges writes every column, not
            // only EmailStatusId.
            _context.JobTaskDetails.Update(jobDocuments);
            await _context.SaveChangesAsync();

            return true;
        }

        public Task<bool> IsHaveDocumentByCompanyCode(string companyCode)
        {
            return _context.JobTaskDetails.AsNoTracking().AnyAsync(c => c.CompanyCode == companyCode);
        }

        public Task<bool> IsHaveDocumentToRdByCompanyCode(string companyCode)
        {
            // True when the company has at least one row whose RD status is Sent.
            return _context.JobTaskDetails.AsNoTracking().AnyAsync(c => c.CompanyCode == companyCode && c.RdstatusId == (int)TransferRdStatus.Sent);
        }

        /// <summary>
        /// Returns document numbers that count as duplicates. If the batch itself repeats any (Id,
        /// TypeCode) pair, it returns those numbers and does not query the database; otherwise it
        /// returns numbers already stored for this company.
        /// </summary>
        public async Task<List<string>> IsExistDocumentNoByTypeAsync(string companyCode, DeliveryModel documentDelivery)
        {
            // Example: documents A/380, A/380 and B/388 form group A/380 with a count of 2, so the
            // result is ["A"].
            var groupData = documentDelivery.Documents.GroupBy(x => new
            {
                Id = x.Header.ExchangedDocument.Id,
                TypeCode = x.Header.ExchangedDocument.TypeCode
            })
                        .Select(g => new
                        {
                            DocumentNo = g.Key.Id,
                            TypeCode = g.Key.TypeCode,
                            Count = g.Count()
                        })
                        .Where(g => g.Count > 1);

            if (groupData.Any())
            {
                return groupData.Select(s => s.DocumentNo).ToList();
            }

            // Existing rows count only while their status is below Failed, or when they are
            // Completed.
            var predicate = PredicateBuilder.New<JobTaskDetail>(a => a.CompanyCode == companyCode && (a.StatusId < (int)JobStatus.Failed || a.StatusId == (int)JobStatus.Completed));
            // The OR chain starts from false, so an empty document list matches no rows instead of
            // every row of the company.
            var orLambda = PredicateBuilder.New<JobTaskDetail>(false);
            foreach (var item in documentDelivery.Documents)
            {
                // Each document adds an exact (number, type) pair, so a number stored under a
                // different type does not match.
                orLambda = orLambda.Or(a => a.DocumentNo == item.Header.ExchangedDocument.Id && a.DocumentType == item.Header.ExchangedDocument.TypeCode);
            }
            predicate = predicate.And(orLambda);
            // Returns one entry per matching stored row, so a number can appear more than once.
            return await DbSet.AsNoTracking().Where(predicate).Select(s => s.DocumentNo).ToListAsync();
        }

        public async Task<List<JobTaskDetailManualDuplicateDto>> IsExistDocumentNoByTypeAsync(JobTaskManualDto jobTask)
        {
            var duplicateErrors = new List<JobTaskDetailManualDuplicateDto>();

            // Step 1: keep only documents whose company code matches the jobtask header. Return empty result if none
            var validJobTaskDetails = jobTask.JobTaskDetails.Where(it => it.CompanyCode == jobTask.CompanyCode);
            if (!validJobTaskDetails.Any())
            {
                return new List<JobTaskDetailManualDuplicateDto>();
            }

            // Step 2: check if there are duplicate in incoming document
            var duplicatesInRequest = validJobTaskDetails
                .GroupBy(it => new { it.DocumentNo, it.DocumentType })
                .Where(g => g.Count() > 1)
                .Select(g => new JobTaskDetailManualDuplicateDto
                {
                    DuplicateType = JobTaskManualDuplicateType.Body,
                    DocumentNo = g.First().DocumentNo,
                    DocumentType = g.First().DocumentType,
                    ErrorMessage = $"Multiple records with the same document no. and type in request body"
                });
            duplicateErrors.AddRange(duplicatesInRequest);

            // Step 3: check if there are duplicate in database
            var documentIdentifiers = validJobTaskDetails.Select(it => new
            {
                it.DocumentNo,
                it.DocumentType
            }).Distinct();

            // Numbers and types are filtered separately so the SQL can use two IN lists. For
            // example, request pairs A/T1 and B/T2 would also match a stored A/T2; the in-memory
            // pair check below removes such cross matches.
            var documentNos = documentIdentifiers.Select(d => d.DocumentNo).Distinct();
            var documentTypes = documentIdentifiers.Select(d => d.DocumentType).Distinct();

            var query = DbSet.AsNoTracking()
                .Where(it => it.CompanyCode == jobTask.CompanyCode
                    && documentNos.Contains(it.DocumentNo)
                    && documentTypes.Contains(it.DocumentType)
                    && (it.StatusId < (int)JobStatus.Failed || it.StatusId == (int)JobStatus.Completed)
                );

            // Keeps one stored row per (number, type) pair, so a pair stored many times yields a
            // single database error.
            var document = await query.GroupBy(it => new
            {
                it.DocumentNo,
                it.DocumentType
            }).Select(g => g.First()).ToListAsync();

            // Keeps only stored rows whose exact number and type pair was in the request.
            var duplicatesInDb = document.Where(db => documentIdentifiers.Any(id => id.DocumentNo == db.DocumentNo && id.DocumentType == db.DocumentType)).Select(it => new JobTaskDetailManualDuplicateDto
            {
                DuplicateType = JobTaskManualDuplicateType.Database,
                DocumentNo = it.DocumentNo,
                DocumentType = it.DocumentType,
                ErrorMessage = $"Document no. {it.DocumentNo} with {it.DocumentType} type already exists in database"
            });

            duplicateErrors.AddRange(duplicatesInDb);

            // Step 4: return response
            return duplicateErrors
                .GroupBy(it => new { it.DocumentNo, it.DocumentType })
                .Select(g => new JobTaskDetailManualDuplicateDto
                {
                    DuplicateType = g.First().DuplicateType,
                    DocumentNo = g.First().DocumentNo,
                    DocumentType = g.First().DocumentType,
                    ErrorMessage = string.Join("; ", g.Select(it => it.ErrorMessage))
                })
                .ToList();
        }

        /// <summary>
        /// Concatenates the assignment onto the statement text that CreateSqlStatement returns for
        /// rows matching the predicate, so that text must end where an assignment can follow.
        /// Returns the affected-row count from ExecuteSqlRawAsync.
        /// </summary>
        public async Task<int> UpdateJobTaskDetailsByDocuments(string etaxNo, List<string> documents)
        {
            // The document list is used in an IN test, so an empty list matches no rows.
            var predicate = PredicateBuilder.New<JobTaskDetail>(i => i.EtaxNo == etaxNo && documents.Contains(i.DocumentNo));

            var sql = CreateSqlStatement(query => query.Where(predicate));
            sql += "CreatedBy = 'RETRY' ";

            return await Db.Database.ExecuteSqlRawAsync(sql);
        }

        public async Task<int> UpdateRDStatusAsync(string etaxNo, string documentNo, TransferRdStatus? status)
        {
            var predicate = PredicateBuilder.New<JobTaskDetail>(i => i.EtaxNo == etaxNo && i.DocumentNo == documentNo);

            var sql = CreateSqlStatement(query => query.Where(predicate));
            // A null status writes SQL NULL; otherwise the enum's integer value is embedded. For
            // example, null gives "RdstatusId = NULL ".
            sql += $"RdstatusId = { (null == status ? "NULL" : ((int)status).ToString()) } ";

            return await Db.Database.ExecuteSqlRawAsync(sql);
        }

        /// <summary>
        /// Sends grid paging, sort, filters and keyword to a stored procedure and wraps the rows in
        /// a MUI data-grid response.
        /// </summary>
        public async Task<MuiDataGridResponse<JobTaskDetailSummaryDto>> GetJobTaskDetailSummaryAsync(string companyCode, MuiDataGridQueryOption query)
        {
            var parameters = new Dapper.DynamicParameters();
            parameters.Add("@CompanyCode", companyCode);

            parameters.Add("@Page", query.Page);
            parameters.Add("@PageSize", query.PageSize);

            // Only the first sort entry is passed on; with no sort entries, neither sort parameter
            // is added.
            if (query.SortModel.Count > 0)
            {
                parameters.Add("@SortBy", query.SortModel[0].Field);
                parameters.Add("@SortOrder", query.SortModel[0].Sort);
            }

            // Maps the grid's array filters on these three fields to the named procedure
            // parameters.
            query.AddArrayFilterParameters(parameters, new Dictionary<string, string>
            {
                { "createdBy", "@UserFilter" },
                { "sellerTaxNo", "@SellerFilter" },
                { "statusId", "@StatusFilter" }
            });

            var actualCreatedStartFilter = query.FilterModel.Items.FirstOrDefault(it => it.Field == "dateCreated" && it.Operator == "onOrAfter")?.Value?.ToString();
            var actualCreatedEndFilter = query.FilterModel.Items.FirstOrDefault(it => it.Field == "dateCreated" && it.Operator == "onOrBefore")?.Value?.ToString();

            // A date range is sent only when both ends are present; a start without an end, or the
            // reverse, is ignored.
            if (!string.IsNullOrEmpty(actualCreatedStartFilter) && !string.IsNullOrEmpty(actualCreatedEndFilter))
            {
                parameters.Add("@DateCreatedStart", actualCreatedStartFilter);
                parameters.Add("@DateCreatedEnd", actualCreatedEndFilter);
            }

            var actualDocStartFilter = query.FilterModel.Items.FirstOrDefault(it => it.Field == "dateDocument" && it.Operator == "onOrAfter")?.Value?.ToString();
            var actualDocEndFilter = query.FilterModel.Items.FirstOrDefault(it => it.Field == "dateDocument" && it.Operator == "onOrBefore")?.Value?.ToString();
            if (!string.IsNullOrEmpty(actualDocStartFilter) && !string.IsNullOrEmpty(actualDocEndFilter))
            {
                parameters.Add("@DateDocumentStart", actualDocStartFilter);
                parameters.Add("@DateDocumentEnd", actualDocEndFilter);
            }

            if (query.FilterModel.QuickFilterValues.Length != 0)
            {
                // Only the first quick-filter value is used as the keyword.
                parameters.Add("@Keyword", query.FilterModel.QuickFilterValues[0]);
            }

            var response = await query.CreateProcedureStatement<JobTaskDetailSummaryDto>("[dbo].[DataGrid_DocumentJobs]", parameters)
                .ToMuiDataGridResponseAsync<JobTaskDetailSummaryDto>(_context, query);

            return response;
        }

        public async Task<List<TextValue>> GetJobTaskDetailCreatedByDropdownItemsAsync(string companyCode, MuiDataGridQueryOption query)
        {
            // Replaces the caller's filter list with its dateCreated entries only, so the dropdown
            // is narrowed by creation date. The caller's query object is changed as a side effect.
            query.FilterModel.Items = query.FilterModel.Items.Where(it => it.Field == "dateCreated").ToList();

            // Reads the distinct CreatedBy values for the company. Single quotes in companyCode
            // are doubled so the value stays inside the SQL string literal.
            var users = (await query
                .CreateSqlStatement<JobTaskDetailSummaryDto>("[dbo].[JobTaskDetails]", "CreatedBy", "CreatedBy", $"CompanyCode = '{companyCode?.Replace("'", "''")}'", true)
                .ToMuiDataGridResponseAsync<JobTaskDetailSummaryDto>(this.Db, query)).Result;

            var createdByNames = users.Select(detail => detail.CreatedBy).ToList();

            var userNames = await _context.Users
                .AsNoTracking()
                .Where(it => createdByNames.Contains(it.UserId!))
                .ToListAsync();

            // Acts as a left outer join: creators with a user record show that user's display
            // name, and any other creator falls back to the raw CreatedBy value.
            var items = users
                .GroupJoin(userNames, detail => detail.CreatedBy, user => user.UserId, (detail, user) => new { Detail = detail, User = user })
                .SelectMany(it => it.User.DefaultIfEmpty(), (it, User) => new { it.Detail, User })
                .Select(it => new TextValue
                {
                    Text = it.User?.DisplayName ?? it.Detail.CreatedBy,
                    Value = it.Detail.CreatedBy,
                })
                .Distinct()
                .ToList();

            return items;
        }

        public async Task<List<TextValue>> GetJobTaskDetailSellerNameDropdownItemsAsync(string companyCode, MuiDataGridQueryOption query)
        {
            // Like the creator dropdown, narrows the caller's filters to dateCreated only before
            // building the query.
            query.FilterModel.Items = query.FilterModel.Items.Where(it => it.Field == "dateCreated").ToList();

            var response = await query
                .CreateSqlStatement<JobTaskDetailSummaryDto>("[dbo].[JobTaskDetails]", "SellerName", "SellerName, SellerTaxNo", $"CompanyCode = '{companyCode?.Replace("'", "''")}'", true)
                .ToMuiDataGridResponseAsync<JobTaskDetailSummaryDto>(this.Db, query);

            // Shows the seller name and uses the seller tax number as the value, which the summary
            // grid's seller filter takes.
            var items = response.Result.Select(it => new TextValue
            {
                Text = it.SellerName,
                Value = it.SellerTaxNo
            })
                .ToList();


            return items;
        }

        public async Task<List<TextValue>> GetJobTaskDetailDocumentTypeDropdownItemsAsync(string companyCode, MuiDataGridQueryOption query)
        {
            // Document types are narrowed by document date, not creation date, and the SQL also
            // limits them to Completed rows.
            query.FilterModel.Items = query.FilterModel.Items.Where(it => it.Field == "dateDocument").ToList();

            var response = await query
                .CreateSqlStatement<JobTaskDetailSummaryDto>("[dbo].[JobTaskDetails]", "DocumentType", "DocumentType", $"CompanyCode = '{companyCode?.Replace("'", "''")}' AND StatusId = {(int)JobStatus.Completed}", true)
                .ToMuiDataGridResponseAsync<JobTaskDetailSummaryDto>(this.Db, query);

            var items = response.Result.Select(it => new TextValue
            {
                Text = it.DocumentType,
                Value = it.DocumentType
            }).ToList();

            return items;
        }

        public async Task<JobTaskDetail> GetByTaskEtaxNoAndDocumentNo(string eTaxNo, string documentNo)
        {
            return await DbSet.AsNoTracking().FirstOrDefaultAsync(w => w.EtaxNo == eTaxNo && w.DocumentNo == documentNo);
        }

        public async Task<List<JobTaskDetail>> GetJobTaskDetailsByEtaxNoAsync(string etaxNo, bool isGenerated)
        {
            // With isGenerated true, returns rows that have been regenerated (DateRegenerated
            // set); with false, returns rows never regenerated.
            return await DbSet.AsNoTracking().Where(i => i.EtaxNo == etaxNo && (
            isGenerated ? i.DateRegenerated != null
            : i.DateRegenerated == null
            )).ToListAsync();
        }

        public Task<JobTaskDetail> GetJobTaskDetailByConversationIdAsync(string conversationId)
        {
            return DbSet.AsNoTracking().FirstOrDefaultAsync(w =>
                w.ConversationId == conversationId);
        }

        /// <summary>
        /// A non-empty conversationId takes precedence and the date range is then ignored;
        /// otherwise either date bound can be given alone, and both are inclusive on DateCreated.
        /// </summary>
        public Task<List<JobTaskDetail>> GetJobTaskDetailsAsync(string? conversationId = null, DateTime? startDate = null, DateTime? endDate = null, int take = 100)
        {
            var query = DbSet.AsNoTracking();

            if (!string.IsNullOrEmpty(conversationId))
            {
                query = query.Where(w => w.ConversationId == conversationId);
            }
            else
            {
                if (startDate.HasValue)
                {
                    query = query.Where(w => w.DateCreated >= startDate.Value);
                }
                if (endDate.HasValue)
                {
                    query = query.Where(w => w.DateCreated <= endDate.Value);
                }
            }

            var excludeStatus = new[] { 9999, 9401, 9990, 9107 };

            // Keeps Completed, never-regenerated rows that have a conversation id and an RD status
            // outside the four listed codes. Take is applied without any ordering, so which rows
            // come back when more than take match is not fixed.
            return query.Where(w =>
                    !string.IsNullOrEmpty(w.ConversationId) &&
                    w.StatusId == (int)JobStatus.Completed && w.RdstatusId.HasValue &&
                    !excludeStatus.Contains(w.RdstatusId.Value) && w.DateRegenerated == null)
                .Take(take)
                .ToListAsync();
        }

        public async Task<List<JobTaskDetail>> GetByDocumentNoListAsync(List<string> documentNos, string companyCode, bool trackChange = false)
        {
            var query = DbSet.Where(i => i.CompanyCode == companyCode && documentNos.Contains(i.DocumentNo));

            // With trackChange true, the entities stay tracked so the caller can modify them and
            // save; otherwise they come back detached.
            return await (trackChange ? query : query.AsNoTracking()).ToListAsync();
        }
    }
}
