/*
 * Reads and writes Company rows, combining Entity Framework queries over DbSet with Dapper SQL on
 * the context's own connection for paged grid data and a database scalar function. Most lookups
 * return only active companies and single-row reads are untracked, while the update paths load
 * tracked entities, edit them and commit with one SaveChangesAsync call. Adding or updating a
 * company with JobType set also stages a "System" user in the same context, so both are saved
 * together. Deactivation toggles the company and passes its new state to the template token,
 * product and user repositories, and subdomain lookup falls back to the product repository.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;
using ZonedDateTime;

namespace valdaRia.Core.Data.Repository;

public class CompanyRepository : Repository<Company>, ICompanyRepository
{
    private readonly IMapper mapper;
    private readonly ITemplateTokenRepository templateTokenRepository;
    private readonly IProductRepository productRepository;
    private readonly IUserRepository userRepository;

    public CompanyRepository(
        ValdaRiaDbContext context,
        IMapper mapper,
        ITemplateTokenRepository templateTokenRepository,
        IProductRepository productRepository,
        IUserRepository userRepository
        ) : base(context)
    {
        this.mapper = mapper;
        this.templateTokenRepository = templateTokenRepository;
        this.productRepository = productRepository;
        this.userRepository = userRepository;
    }

    /// <summary>
    /// Maps active companies to CompanyViewModel inside the SQL query through AutoMapper
    /// projection, so only the mapped columns are read.
    /// </summary>
    public Task<List<CompanyViewModel>> GetActiveCompanyAsync()
    {
        return DbSet.Where(w => w.IsActive == true).ProjectTo<CompanyViewModel>(mapper.ConfigurationProvider).ToListAsync();
    }

    /// <summary>
    /// Builds a paged SQL query over the Companies table with the Syncfusion adapter, selecting
    /// CompanyCode as Code and CompanyName as Name and keeping only IsActive = 1. The second
    /// statement runs only when the grid asks for counts. Otherwise the count is the number of rows
    /// on this page, so a page of 20 out of 300 reports 20.
    /// </summary>
    public async Task<ListWithIndexOf<CompanyViewModel>> GetAll(SyncfusionDataAdapterRequest adapterRequest)
    {
        SyncfusionDataAdapter<Company> dataAdapter = new SyncfusionDataAdapter<Company>();
        var paging = new PagingViewModel(adapterRequest.Take, adapterRequest.Skip);

        var statements = dataAdapter.CreateSqlStatement("Companies",
            adapterRequest,
            out var parameters,
            "[CompanyCode] [Code], [CompanyName] [Name]",
            "[IsActive] = 1"
        );

        var result = await Db.Database.GetDbConnection()
            .QueryAsync<CompanyViewModel>(statements[0], parameters);

        var count = adapterRequest.RequiresCounts
            ? await Db.Database.GetDbConnection().QueryFirstOrDefaultAsync<int>(statements[1], parameters)
            : result.Count();

        return new ListWithIndexOf<CompanyViewModel>(result, count, paging);
    }

    /// <summary>
    /// Untracked read, so changes made to the returned entity are not saved by a later
    /// SaveChangesAsync.
    /// </summary>
    public async Task<Company> GetByCompanyCode(string companyCode)
    {
        return await DbSet.AsNoTracking().FirstOrDefaultAsync(w => w.CompanyCode == companyCode && w.IsActive == true);
    }

    public Task<Company> GetByCustomerCodeAsync(string customerCode)
    {
        return DbSet.AsNoTracking().FirstOrDefaultAsync(w => w.CustomerCode == customerCode && w.IsActive == true);
    }

    /// <summary>
    /// Falls back to a product with this subdomain when no active company owns it; null when
    /// neither matches.
    /// </summary>
    public async Task<Company> GetBySubDomain(string subDomain)
    {
        // This query is tracked, unlike the fallback below, which goes through GetByCompanyCode
        // and returns an untracked entity.
        var company = await DbSet.FirstOrDefaultAsync(w => w.SubDomain == subDomain && w.IsActive == true);
        if (company == null)
        {
            var product = await this.productRepository.GetProductBySubDomain(subDomain);
            if (product != null)
            {
                // The product's company must itself be active, otherwise null is returned.
                company = await this.GetByCompanyCode(product.CompanyCode);
            }
        }
        return company;
    }

    public async Task<DateTime> GetDayRecordDisplayLimitAsync(string companyCode)
    {
        // Default for a null or empty code is the start of today, as given by ZonedDateTimeHelper,
        // minus 45 days.
        DateTime DayRecordDisplayLimit = ZonedDateTime.ZonedDateTimeHelper.Now.Date.AddDays(-45);
        if (!string.IsNullOrEmpty(companyCode))
        {
            // With a code, the database function decides the limit and the 45-day default is
            // discarded.
            DayRecordDisplayLimit = await this.Db.Database.GetDbConnection()
          .QueryFirstOrDefaultAsync<DateTime>("SELECT dbo.GetCompanyDayRecordDisplayLimit(@companyCode)", new { companyCode });
        }
        return DayRecordDisplayLimit;
    }

    public async Task<ListWithIndexOf<CompanySummary>> GetCompaiesSummary(SyncfusionDataAdapterRequest adapterRequest)
    {
        SyncfusionDataAdapter<CompanySummary> dataAdapter = new SyncfusionDataAdapter<CompanySummary>();
        var paging = new PagingViewModel(adapterRequest.Take, adapterRequest.Skip);

        string keyword = null;
        // Only the first search entry is used. Its key becomes the @keyword argument of the table
        // function, and "Keyword" is added to that entry's field list, which changes the caller's
        // request object.
        if (adapterRequest.Search?.Any() == true)
        {
            keyword = adapterRequest.Search[0].Key;
            adapterRequest.Search[0].Fields.Add("Keyword");
        }

        var statements = dataAdapter.CreateSqlStatement("dbo.CompanySummary(@keyword)",
            adapterRequest,
            out var parameters,
            select: "*");

        // Added after CreateSqlStatement because the FROM clause itself references @keyword. A
        // null keyword is passed when there is no search.
        parameters.Add("keyword", keyword);

        var result = await Db.Database.GetDbConnection()
            .QueryAsync<CompanySummary>(statements[0], parameters);

        var count = adapterRequest.RequiresCounts
            ? await Db.Database.GetDbConnection().QueryFirstOrDefaultAsync<int>(statements[1], parameters)
            : result.Count();

        return new ListWithIndexOf<CompanySummary>(result, count, paging);
    }

    public async Task<List<Company>> GetCompanyByTenantId(Guid? tenantId)
    {
        return await this.DbSet.Where(w => w.TenantId == tenantId && w.IsActive == true).ToListAsync();
    }

    public async Task<bool> AddCompany(CreateUpdateCompanyViewModel companyData, string userName)
    {
        // A null view model still yields a company, with only the audit and active fields below
        // set.
        var company = companyData != null ? this.mapper.Map<Company>(companyData) : new Company();

        DateTime now = ZonedDateTimeHelper.Now;

        company.DateCreated = now;
        company.CreatedBy = userName;
        company.IsActive = true;

        this.Db.Add(company);

        // JobType null or false adds no user. The user is only staged, and the SaveChangesAsync
        // below commits company and user together.
        if (company.JobType == true)
        {
            await CreateSystemuser(company);
        }

        return await this.Db.SaveChangesAsync() > 0;
    }
    /// <summary>
    /// Adds a System user with AccessLevel 0 to the context without saving, so callers must call
    /// SaveChangesAsync. When updated is true, it first checks the database for a saved System user
    /// of the company and returns if one exists. That check does not see users still pending in the
    /// context, and new companies skip it.
    /// </summary>
    public async Task CreateSystemuser(Company company,bool updated = false)
    {
        if (updated)
        {
            if (await Db.Users.AnyAsync(it => it.CompanyCode == company.CompanyCode && it.DisplayName == "System"))
            {
                return;
            }
        }

        var user = new User()
        {
            AccessLevel = 0,
            CompanyCode = company.CompanyCode,
            CreatedBy = company.CreatedBy,
            DateCreated = ZonedDateTimeHelper.Now,
            IsActive = true,
            UserId = Guid.CreateVersion7().ToString(),
            DisplayName = "System",
            LanguageId = 1
        };
        this.Db.Users.Add(user);
    }

    public async Task<bool> UpdateCompany(CreateUpdateCompanyViewModel companyData, string userName)
    {
        // The lookup ignores IsActive, so an inactive company can be edited and reactivated by the
        // IsActive copy below.
        var company = await DbSet.FirstOrDefaultAsync(w => w.CompanyCode == companyData.CompanyCode);
        if (company == null)
        {
            return false;
        }

        DateTime now = ZonedDateTimeHelper.Now;

        // Copies the editable fields one by one. CompanyCode, the creation audit fields and any
        // property not assigned here keep their stored values.
        company.CompanyName = companyData.CompanyName;
        company.CompanySymbol = companyData.CompanySymbol;
        company.JobType = companyData.JobType;
        company.EmailAlert = companyData.EmailAlert;
        company.BasePath = companyData.BasePath;
        company.WorkflowPath = companyData.WorkflowPath;
        company.InputPath = companyData.InputPath;
        company.OutputPath = companyData.OutputPath;
        company.CronGenerateBatch = companyData.CronGenerateBatch;
        company.CronReturn = companyData.CronReturn;
        company.IsAutoSendMail = companyData.IsAutoSendMail;
        company.IsAutoSendSms = companyData.IsAutoSendSms;
        company.IsAutoSendRd = companyData.IsAutoSendRd;
        company.CronSendRd = companyData.CronSendRd;
        company.IsDocOne = companyData.IsDocOne;
        company.IsExternalSftp = companyData.IsExternalSftp;
        company.ExternalSftphost = companyData.ExternalSftphost;
        company.ExternalSftpport = companyData.ExternalSftpport;
        company.ExternalSftpusername = companyData.ExternalSftpusername;
        company.ExternalSftppassword = companyData.ExternalSftppassword;
        company.ExternalSftppath = companyData.ExternalSftppath;
        company.PdfNameFormat = companyData.PdfNameFormat;
        company.XmlNameFormat = companyData.XmlNameFormat;
        company.ReportNameFormat = companyData.ReportNameFormat;
        company.RdReportNameFormat = companyData.RdReportNameFormat;
        company.Hsmslot = companyData.Hsmslot;
        company.SizeZipXml = companyData.SizeZipXml;
        company.SizeZipPdf = companyData.SizeZipPdf;
        company.TaxId = companyData.TaxId;
        company.DayOfRecordDisplay = companyData.DayOfRecordDisplay;
        company.DayOfKeepFile = companyData.DayOfKeepFile;
        company.DateModified = now;
        company.ModifiedBy = userName;
        company.CanEditEmail = companyData.CanEditEmail;
        company.CanEditSmsTelNo = companyData.CanEditSmsTelNo;
        company.IsActive = companyData.IsActive;

        this.Db.Update(company);

        // Passing true makes CreateSystemuser skip companies that already have a saved System
        // user, so repeated updates add no duplicates.
        if (company.JobType == true)
        {
            await CreateSystemuser(company, true);
        }

        return await this.Db.SaveChangesAsync() > 0;
    }

    public async Task<bool> UpdateCompanyInActive(string companyCode, string userName)
    {
        var company = await DbSet.FirstOrDefaultAsync(w => w.CompanyCode == companyCode);
        var now = ZonedDateTimeHelper.Now;
        if (company != null)
        {
            // Toggles rather than sets, so two calls restore the original state.
            company.IsActive = !company.IsActive;
            company.DateModified = now;
            company.ModifiedBy = userName;

            // The company's new state is passed on to its template tokens, products and users by
            // company code.
            await this.templateTokenRepository.UpdateTemplateTokenInActiveByCompanyCode(companyCode, userName, company.IsActive);
            await this.productRepository.UpdateProductInActiveByCompanyCode(companyCode, userName, company.IsActive);
            await this.userRepository.UpdateUserInActiveByCompanyCode(companyCode, userName, company.IsActive);
            this.Db.Update(company);
        }

        // This line is also reached when no company matches. The result is whether
        // SaveChangesAsync wrote any rows.
        return await this.Db.SaveChangesAsync() > 0;
    }

    public Task<Company> GetByGuid(Guid uid)
    {
        return DbSet.AsNoTracking().FirstOrDefaultAsync(w => w.GuId == uid && w.IsActive == true);
    }

    public Task<Company> GetByRefClientId(int refClientId)
    {
        return DbSet.AsNoTracking().FirstOrDefaultAsync(w => w.RefClientId == refClientId && w.IsActive == true);
    }

    /// <summary>
    /// No match yields default(Guid) rather than null, because Guid is a value type.
    /// </summary>
    public async Task<Guid> GetGuidByCompanyCode(string companyCode)
    {
        return await DbSet.Where(w => w.CompanyCode == companyCode && w.IsActive == true)
            .Select(s => s.GuId)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Unlike the other reads, this includes inactive companies.
    /// </summary>
    public async Task<List<Company>> GetAllCompaniesAsync()
    {
        return await DbSet.AsNoTracking().ToListAsync();
    }
}
