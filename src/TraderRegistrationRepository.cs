/*
 * Reads trader registration rows: a paged grid result built as SQL over the registrations table,
 * the earliest accepted and active registration for a tax id, a date- and keyword-filtered list
 * for export, and a lookup by profile code. The grid path hands the SQL built from the request to
 * ToMuiDataGridResponseAsync.
 */
using AutoMapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    public class TraderRegistrationRepository : Repository<TraderRegistration>, ITraderRegistrationRepository
    {
        public TraderRegistrationRepository(ValdaRiaDbContext context) : base(context)
        {
        }

        public Task<MuiDataGridResponse<TraderRegistrationViewModel>> GetTraderRegistration(
            MuiDataGridQueryOption request)
        {
            return request.CreateSqlStatement<TraderRegistrationViewModel>("[dbo].[TraderRegistrations]", "Timestamp", "*", "", false)
                .ToMuiDataGridResponseAsync(Db, request);
        }

        public Task<TraderRegistration> GetTraderRegistrationByTaxId(string taxId)
        {
            // Ascending Timestamp order picks the earliest match; rows whose flags are false or
            // null are excluded.
            return DbSet
                .Where(w => w.TaxId == taxId && w.IsAccepted == true && w.IsActive == true)
                .OrderBy(it => it.Timestamp)
                .FirstOrDefaultAsync();
        }

        public async Task<List<TraderRegistration>> GetTradersXlsx(string companyCode, ReportQueryXlsx request)
        {
            // The company only supplies the default start date; an unknown code returns null, not
            // an empty list.
            var getCompany = await Db.Companies.FirstOrDefaultAsync(c => c.CompanyCode == companyCode);
            if (getCompany == null)
            {
                return null;
            }

            // Missing bounds default to the company's creation time and the current time and are
            // written back into request; both bounds are inclusive.
            if (!request.StartDate.HasValue)
            {
                request.StartDate = getCompany.DateCreated;
            }

            if (!request.EndDate.HasValue)
            {
                request.EndDate = ZonedDateTime.ZonedDateTimeHelper.Now;
            }

            var query = Db.TraderRegistrations
                .AsNoTracking()
                .Where(w => w.Timestamp >= request.StartDate && w.Timestamp <= request.EndDate);

            if (!string.IsNullOrEmpty(request.Keyword))
            {
                // The keyword matches a substring of either the tax id or the company name.
                query = query.Where(w => w.TaxId.Contains(request.Keyword)
                                         || w.CompanyName!.Contains(request.Keyword));
            }

            return await query.ToListAsync();
        }

        public Task<TraderRegistration> FindByProfileCodeAsync(string profileCode)
        {
            return DbSet.FirstOrDefaultAsync(it => it.ProfileCode == profileCode);
        }
    }
}
