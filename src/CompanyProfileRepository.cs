/*
 * Reads and writes CompanyProfile rows through Entity Framework Core. It looks them up by id, tax
 * id and branch, company code, tenant GUID, LINE LIFF value or custom-domain state, and it copies
 * a CompanyProfileViewModel into a new or loaded entity before saving. AddProfile, UpdateProfile
 * and UpdateLineLiff save at once and return the entity only when SaveChangesAsync reports at
 * least one written row, otherwise null. Lookups come tracked or untracked, and only tracked
 * results are persisted by a later SaveChangesAsync on the same context. GetDateAutoSendRD is pure
 * date arithmetic that turns a profile's automatic-send setting into the next send time, pulled to
 * a monthly cutoff day for earlier-month documents.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZonedDateTime;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Extensions;

namespace valdaRia.Core.Data.Repository
{
    /// <summary>
    /// DbSet is queried here as the CompanyProfile set and Db is used as the context that adds,
    /// updates and saves; both come from the Repository&lt;CompanyProfile&gt; base.
    /// </summary>
    public class CompanyProfileRepository : Repository<CompanyProfile>, ICompanyProfileRepository
    {
        public CompanyProfileRepository(ValdaRiaDbContext context) : base(context) { }
        public async Task<CompanyProfile> GetByCompanyProfileId(int companyProfileId)
        {
            // The result is tracked, so a caller may change it and save through the same context;
            // null when no row has this id.
            var result = await DbSet.FirstOrDefaultAsync(w => w.CompanyProfileId == companyProfileId);
            return result;
        }
        public async Task<CompanyProfile> GetByBranchNo(string taxId, string branchNo)
        {
            // Tax id and branch number together pick out one branch of a taxpayer; if several rows
            // match, only the first is returned.
            var result = await this.DbSet.FirstOrDefaultAsync(w => w.TaxId == taxId && w.BranchNo == branchNo);
            return result;
        }
        public async Task<List<CompanyProfile>> GetByTaxId(string taxId)
        {
            // Returns every branch under the tax id, active or not, tracked.
            var result = await DbSet.Where(w => w.TaxId == taxId).ToListAsync();
            return result;
        }
        public async Task<List<CompanyProfile>> GetByCompanyCode(string companyCode)
        {
            var result = await DbSet.Where(w => w.CompanyCode == companyCode).ToListAsync();
            return result;
        }

        public async Task<List<CompanyProfile>> GetByCompanyCode(List<string> companyCodes)
        {
            // Translates to an IN list over the given codes; an empty list yields an empty result.
            var result = await DbSet.Where(w => companyCodes.Contains(w.CompanyCode)).ToListAsync();
            return result;
        }

        public async Task<List<CompanyProfile>> GetByGuidAsync(Guid guid)
        {
            // Same query as GetByMainCompanyGuid: all tracked profiles belonging to the tenant.
            var result = await DbSet.Where(w => w.TenantId == guid).ToListAsync();
            return result;
        }
        public async Task<List<CompanyProfile>> GetProfileCustomDomainAsync()
        {
            // A profile qualifies only if it has a non-blank domain, the domain is switched on and
            // the profile itself is active.
            var result = await DbSet.Where(w => !string.IsNullOrWhiteSpace(w.CustomDomain) && w.IsActiveCustomDomain == true && w.IsActive).ToListAsync();
            return result;
        }
        public async Task<CompanyProfile> AddProfile(CompanyProfileViewModel profileData, string userName)
        {

            // A single timestamp is taken, so the creation time matches across all fields set in
            // this call.
            DateTime today = ZonedDateTimeHelper.Now;
            // CountryCode, Address2 and CustomSenderName are fixed values here rather than taken
            // from the view model, and new profiles always start active.
            CompanyProfile company = new CompanyProfile()
            {
                CompanyCode = profileData.CompanyCode,
                CompanyName = profileData.CompanyName,
                CompanyNameEn = profileData.CompanyNameEn,
                TaxId = profileData.TaxId,
                BranchNo = profileData.BranchCode,
                BuildingName = profileData.BuildingName,
                BuildingNumber = profileData.BuildingNumber,
                Address1 = profileData.Address,
                Address2 = "",
                Address1En = profileData.AddressEn,
                ProvinceCode = profileData.ProvinceCode,
                DistrictCode = profileData.DistrictCode,
                SubDistrictCode = profileData.SubDistrictCode,
                PostCode = profileData.PostCode,
                CountryCode = "TH",
                PhoneNumber = profileData.PhoneNumber,
                FaxNumber = profileData.FaxNumber,
                IsActive = true,
                CreatedBy = userName,
                DateCreated = today,
                ThemeColor = profileData.ThemeColor,
                TenantId = profileData.TenantId,
                LogoFileName = profileData.ImageFile?.FileName,
                IsUseCustomTemplate = profileData.IsUseCustomTemplate,
                IsSendSms = profileData.IsSendSms ?? false,
                IsSendPdfPassword = profileData.IsSendPdfPassword ?? false,
                Alley = profileData.Alley,
                Village = profileData.Village,
                VillageNumber = profileData.VillageNumber,
                Street = profileData.Street,
                CustomSenderName = "valdaRia"
            };
            // With no SendRdType, AutoSendRdType and AutoSendRdCustomDay keep the entity's
            // defaults.
            if (profileData.SendRdType is not null)
            {
                company.AutoSendRdType = (int)profileData.SendRdType;
                // The custom day count is stored only for the Custom type and cleared for any
                // other, so a stale count never survives a type change.
                if (profileData.SendRdType == AutoSendRdType.Custom)
                {
                    company.AutoSendRdCustomDay = profileData.SendRdCustomDay;
                }
                else
                {
                    company.AutoSendRdCustomDay = null;
                }
            }
            Db.Add(company);
            // A zero row count returns null even though the entity was added to the context.
            if (await Db.SaveChangesAsync() > 0)
                return company;

            return null;
        }
        public async Task<CompanyProfile> UpdateProfile(CompanyProfileViewModel profileData, string userName)
        {
            DateTime today = ZonedDateTimeHelper.Now;
            // The found row is used without a null check, so the view model's CompanyProfileId
            // must exist. CompanyCode, TenantId and IsUseCustomTemplate are left unchanged by this
            // method.
            var company = await DbSet.FirstOrDefaultAsync(w => w.CompanyProfileId == profileData.CompanyProfileId);

            company.CompanyName = profileData.CompanyName;
            company.CompanyNameEn = profileData.CompanyNameEn;
            company.TaxId = profileData.TaxId;
            company.BranchNo = profileData.BranchCode;
            company.BuildingName = profileData.BuildingName;
            company.BuildingNumber = profileData.BuildingNumber;
            company.Address1 = profileData.Address;
            company.Address2 = "";
            company.Address1En = profileData.AddressEn;
            company.ProvinceCode = profileData.ProvinceCode;
            company.DistrictCode = profileData.DistrictCode;
            company.SubDistrictCode = profileData.SubDistrictCode;
            company.PostCode = profileData.PostCode;
            company.PhoneNumber = profileData.PhoneNumber;
            company.FaxNumber = profileData.FaxNumber;
            // Saving through this method marks the profile active again even if it had been
            // deactivated.
            company.IsActive = true;
            company.ModifiedBy = userName;
            company.DateModified = today;
            company.ThemeColor = profileData.ThemeColor;
            // When no new image is uploaded, the stored logo name is kept instead of being
            // cleared.
            company.LogoFileName = profileData.ImageFile?.FileName ?? company.LogoFileName;
            // DateCerRequest is copied from the view model as is, so the form value replaces what
            // SetCerRequestStatus wrote.
            company.DateCerRequest = profileData.DateCerRequest;
            company.IsSendSms = profileData.IsSendSms ?? false;
            company.IsSendPdfPassword = profileData.IsSendPdfPassword ?? false;
            company.Alley = profileData.Alley;
            company.Village = profileData.Village;
            company.VillageNumber = profileData.VillageNumber;
            company.Street = profileData.Street;
            company.ReplyEmail = profileData.ReplyEmail;
            // A missing sender name falls back to the same default AddProfile uses.
            company.CustomSenderName = profileData.CustomSenderName ?? "valdaRia";
            // Same SendRdType rule as AddProfile: nothing changes when it is null, and the custom
            // day is kept only for Custom.
            if (profileData.SendRdType is not null)
            {
                company.AutoSendRdType = (int)profileData.SendRdType;
                if (profileData.SendRdType == AutoSendRdType.Custom)
                {
                    company.AutoSendRdCustomDay = profileData.SendRdCustomDay;
                }
                else
                {
                    company.AutoSendRdCustomDay = null;
                }
            }
            Db.Update(company);
            if (await Db.SaveChangesAsync() > 0)
                return company;

            return null;
        }

        public async Task<CompanyProfile> GetCompanyByLineLiff(string lineLiff)
        {
            // Contains is a substring match on LineLiff, so a short value can match a longer
            // stored one; the first match wins.
            var company = await DbSet.Where(w => w.LineLiff.Contains(lineLiff)).FirstOrDefaultAsync();
            return company;
        }

        public async Task<CompanyProfile> UpdateLineLiff(string companyCode, string lineLiff)
        {
            // When several profiles share the company code, only the first one found is updated.
            var company = await DbSet.FirstOrDefaultAsync(w => w.CompanyCode == companyCode);
            if (company != null)
            {
                company.LineLiff = lineLiff;
                Db.Update(company);
                if (await Db.SaveChangesAsync() > 0)
                    return company;
                return null;
            }
            return null;
        }

        public async Task<CompanyProfile> GetProfileByTenantAndTaxId(Guid guid, string taxId)
        {
            var result = await DbSet.FirstOrDefaultAsync(w => w.TenantId == guid && w.TaxId == taxId);
            return result;
        }

        public async Task<List<CompanyProfile>> GetProfilesByTenantAndTaxId(Guid guid, string taxId)
        {
            var result = await DbSet.AsNoTracking().Where(w => w.TenantId == guid && w.TaxId == taxId).ToListAsync();
            return result;
        }
        public async Task<List<CompanyProfile>> GetByMainCompanyGuid(Guid uid)
        {
            var result = await DbSet.Where(w => w.TenantId == uid).ToListAsync();
            return result;
        }
        public async Task<int> GetCompanyProfileCountByMainCompanyGuid(Guid uid)
        {
            // Counts the tenant's profiles in the database without loading the rows.
            var result = await DbSet.Where(w => w.TenantId == uid).Select(c => c.CompanyProfileId).CountAsync();
            return result;
        }
        public async Task<CompanyProfile> GetbyTaxId(string taxId)
        {            
            // Untracked; with several branches under one tax id, no ordering decides which branch
            // is returned.
            var result = await DbSet.AsNoTracking().FirstOrDefaultAsync(w => w.TaxId == taxId);
            return result;
        }
        public async Task<bool> SetCerRequestStatus(int companyProfileId, bool status)
        {
            // The id must exist, because the result is used without a null check. The request date
            // is stamped with the current time whether status is true or false.
            var companyProfile = await Db.CompanyProfiles.FirstOrDefaultAsync(c => c.CompanyProfileId == companyProfileId);
            companyProfile.IsCerRequest = status;
            companyProfile.DateCerRequest = ZonedDateTimeHelper.Now;
            Db.Update(companyProfile);
            var result = await Db.SaveChangesAsync();
            return result > 0;
        }
        /// <summary>
        /// Returns the query task directly without awaiting it.
        /// </summary>
        public Task<bool> IsExistsByTenantId(Guid tenantId) =>
            Db.CompanyProfiles.AsNoTracking().AnyAsync(w => w.TenantId == tenantId);

        public async Task<CompanyProfile> GetCompanyProfileByTaxId(string taxId, string companyCode)
        {
            // Profiles are linked to Companies by TenantId = GuId, and the code filter applies to
            // the parent company's CompanyCode, not to the profile's own code.
            var combine = await Db.CompanyProfiles.AsNoTracking()
                .Join(Db.Companies.AsNoTracking(),
                    cp => cp.TenantId,
                    c => c.GuId,
                    (cp, c) => new {CompanyProfile = cp, Company = c})
                .Where(w => w.CompanyProfile.TaxId == taxId && w.Company.CompanyCode == companyCode)
                .Select(s => s.CompanyProfile)
                .FirstOrDefaultAsync();
            return combine;
        }

        public async Task<List<CompanyProfile>> GetCompanyProfilesByCompanyCodeAsync(string companyCode)
        {
            // Newest profiles come first, only those with a tax id are kept, and the list is
            // capped at 1000 rows.
            var result = await Db.CompanyProfiles.AsNoTracking()
                .Join(Db.Companies.AsNoTracking(),
                    cp => cp.TenantId,
                    c => c.GuId,
                    (cp, c) => new {CompanyProfile = cp, c.CompanyCode})
                .Where(w => w.CompanyCode == companyCode && !string.IsNullOrEmpty(w.CompanyProfile.TaxId))
                .OrderByDescending(w => w.CompanyProfile.DateCreated)
                .Select(s => s.CompanyProfile)
                .Take(1000).ToListAsync();
            return result;
        }

        /// <summary>
        /// Unlike GetByTaxId, only active profiles are returned, and they are untracked.
        /// </summary>
        public async Task<List<CompanyProfile>> GetProfilesByTaxIdAsync(string taxId) =>
            await Db.CompanyProfiles.AsNoTracking().Where(it => it.TaxId == taxId && it.IsActive).ToListAsync();

        /// <summary>
        /// dayCutoff is used as a day of the current month and of the next one, so it must exist in
        /// both months or the DateTime constructor throws ArgumentOutOfRangeException. An unknown
        /// AutoSendRdType returns null before any cutoff logic runs.
        /// </summary>
        public DateTime? GetDateAutoSendRD(DateTime dateCurrent, DateTime dateDocument, CompanyProfile companyProfile, int dayCutoff=10)
        {
            DateTime? resultDateTime;
            switch (companyProfile.AutoSendRdType)
            {
                case (int)AutoSendRdType.NextDay:
                    // Example: dateCurrent 5 Mar 14:00 gives 6 Mar 01:00.
                    resultDateTime = dateCurrent.Date.AddDays(1).AddHours(1);
                    break;
                case (int)AutoSendRdType.Custom:
                    if (companyProfile.AutoSendRdCustomDay is not null)
                        resultDateTime = dateCurrent.Date.AddDays((double)companyProfile.AutoSendRdCustomDay).AddHours(1);
                    else
                        resultDateTime = dateCurrent.Date.AddDays(3).AddHours(1);
                    break;
                case (int)AutoSendRdType.DayOfTheMonth:
                    // Example: cutoff 10 on 5 Mar builds 10 Mar 01:00 and moves it to 10 Apr
                    // 01:00.
                    resultDateTime = new DateTime(dateCurrent.Year, dateCurrent.Month, dayCutoff, 1, 0, 0, DateTimeKind.Local).AddMonths(1);
                    break;
                default:
                    return null;
            }
            // dateCutOff18h is 18:00 on the cutoff day of the next month and marks the latest
            // acceptable send time.
            var cutoffDate18h = new DateTime(dateCurrent.Year, dateCurrent.Month, dayCutoff, 18, 0, 0, DateTimeKind.Local);
            var dateCutOff18h = cutoffDate18h.AddMonths(1);
            // The override applies only to a document dated in a month before dateCurrent while
            // today is still on or before the cutoff day.
            if (dateDocument.IsEarlierMonth(dateCurrent) && dateCurrent.Day <= dayCutoff)
            {
                // Example with cutoff 10: on 10 Mar 09:00 the result becomes 10 Mar 18:00. A
                // 45-day custom setting from 4 Mar gives 18 Apr 01:00, past 10 Apr 18:00, so it
                // also becomes 10 Mar 18:00. NextDay on 4 Mar instead falls to 10 Mar 01:00.
                if ((dateCurrent.Day == dayCutoff && dateCurrent.Hour < 18) || resultDateTime > dateCutOff18h)
                {
                    resultDateTime = new DateTime(dateCurrent.Year, dateCurrent.Month, dayCutoff, 18, 0, 0, DateTimeKind.Local);
                }
                else
                {
                    resultDateTime = new DateTime(dateCurrent.Year, dateCurrent.Month, dayCutoff, 1, 0, 0, DateTimeKind.Local);
                }
            }
            return resultDateTime;
        }

        /// <summary>
        /// The profile is loaded tracked, so SaveChangesAsync persists the edits without Db.Update;
        /// the id must exist because the result is used without a null check.
        /// </summary>
        public async Task UpdateCustomDomainAsync(string userId, int id, string customDomain,string customSenderName, bool isActive = false)
        {
            var profile = await DbSet.FirstOrDefaultAsync(w => w.CompanyProfileId == id);
            profile.CustomDomain = customDomain;
            profile.CustomSenderName = customSenderName;
            // CustomName is always overwritten with the same fixed value, whatever the caller
            // passes.
            profile.CustomName = "notification";
            profile.IsActiveCustomDomain = isActive;
            profile.ModifiedBy = userId;
            // The saved row count is discarded, so a call that writes nothing looks the same to
            // the caller as one that does.
            await Db.SaveChangesAsync();
        }
        public async Task<CompanyProfile> GetCompanyByCodeAndTantIdAsync(Guid tenantId, string companyCode)
        {
            // Both tenant and company code must match; the first match is returned, or null.
            var company = await DbSet.FirstOrDefaultAsync(i => i.TenantId.Equals(tenantId) && i.CompanyCode.Equals(companyCode));
            return company;
        }

        public async Task<CompanyProfile?> GetCompanyProfileByCompanyCodeAsync(string companyCode,
            bool trackChange)
        {
            // With trackChange false the query uses AsNoTracking, so edits to the result are not
            // saved by a later SaveChangesAsync.
            var company = await (!trackChange ? DbSet.AsNoTracking() : DbSet).FirstOrDefaultAsync(i => i.CompanyCode == companyCode);
            return company;
        }

        public async Task<List<CompanyProfile>> GetCompanyProfileByGuidAsync(Guid guid, bool trackChange)
        {
            var company = await (!trackChange ? DbSet.AsNoTracking() : DbSet).Where(i => i.TenantId.Equals(guid)).ToListAsync();
            return company;
        }

        public async Task<List<CompanyProfile>> GetCompanyProfilesByMainCompanyCodeAsync(string companyCode, bool trackChange)
        {
            // StartsWith is a prefix match, so "AB" returns profiles coded "AB" as well as "AB01"
            // and "ABX".
            var company = await (!trackChange ? DbSet.AsNoTracking() : DbSet).Where(i => i.CompanyCode.StartsWith(companyCode)).ToListAsync();
            return company;
        }

        public async Task<List<CompanyProfile>> GetCompanyProfilesByTenantIdAndTaxIdAsync(Guid tenantId, string taxId, bool trackChange)
        {
            var companies = await (!trackChange ? DbSet.AsNoTracking() : DbSet).Where(i => i.TenantId.Equals(tenantId) && i.TaxId.Equals(taxId)).ToListAsync();
            return companies;
        }
    }
}
