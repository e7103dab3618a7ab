/*
 * Stores and queries company certificate rows. Adds and updates go through EF change tracking and
 * SaveChanges, while reads use AsNoTracking. Bulk status changes (deactivate by tax id or company
 * code, mark as paid) run as parameterized raw SQL directly on dbo.CompanyCertificates. That SQL
 * bypasses the context, so entities it has already loaded keep their old values. Each write
 * reports true only when at least one row was affected.
 */
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Domain.Core.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository.V2
{
    public class CompanyCertificateRepository : ICompanyCertificateRepository
    {
        private readonly ValdaRiaDbContext dbContext;

        public CompanyCertificateRepository(ValdaRiaDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public async Task<bool> AddCompanyCertificateAsync(CompanyCertificate companyCertificate, CancellationToken cancellationToken)
        {
            dbContext.CompanyCertificates.Add(companyCertificate);
            // SaveChangesAsync returns the number of rows written, so true means the insert
            // reached the database.
            return await dbContext.SaveChangesAsync(cancellationToken) > 0;
        }

        public async Task<bool> UpdateCompanyCertificatesAsync(List<CompanyCertificate> companyCertificates, CancellationToken cancellationToken)
        {
            // A null or empty list returns false without touching the database.
            if (companyCertificates == null || !companyCertificates.Any())
            {
                return false;
            }
            foreach (var item in companyCertificates)
            {
                // Update marks every property of each item as modified, so all columns are
                // written, not just the ones the caller changed.
                dbContext.CompanyCertificates.Update(item);
            }
            // All items go out in one SaveChanges call; the result is true if any row was written.
            return await dbContext.SaveChangesAsync(cancellationToken) > 0;
        }

        public async Task<List<CompanyCertificate>> GetByTaxIdAsync(string taxId, CancellationToken cancellationToken)
        {
            return await dbContext.CompanyCertificates.AsNoTracking().Where(c => c.TaxId == taxId).ToListAsync(cancellationToken);
        }

        public async Task<List<CompanyCertificate>> GetByBatchIdAsync(Guid batchId, CancellationToken cancellationToken)
        {
            return await dbContext.CompanyCertificates.AsNoTracking().Where(c => c.BatchId == batchId).ToListAsync(cancellationToken);
        }

        public async Task<List<CompanyCertificate>> GetActiveBatch(string companyCode, string taxId, CancellationToken cancellationToken)
        {
            // Only active rows are returned, and the company code and the tax id must both match.
            return await dbContext.CompanyCertificates.AsNoTracking().Where(c => c.CompanyCode == companyCode && c.TaxId == taxId && c.IsActive == true).ToListAsync(cancellationToken);
        }

        public async Task<CompanyCertificate> GetByIdAsync(int id, CancellationToken cancellationToken)
        {
            // Gives null when no certificate has this id.
            return await dbContext.CompanyCertificates.AsNoTracking().FirstOrDefaultAsync(c => c.CertificateId == id, cancellationToken);
        }

        public async Task<bool> SetInActiveAllByTaxIdAsync(string taxId, CancellationToken cancellationToken)
        {
            // Because of the IsActive = 1 condition, rows that are already inactive are not
            // counted, so false means the tax id had no active certificate, not that the update
            // failed.
            var sql = "UPDATE dbo.CompanyCertificates SET IsActive = 0 WHERE TaxId = @taxId AND IsActive = 1";
            var parameters = new[]
            {
                new SqlParameter("@taxId", taxId)
            };

            // The tax id is sent as a SqlParameter, not spliced into the SQL text.
            return await dbContext.Database.ExecuteSqlRawAsync(sql, parameters, cancellationToken) > 0;
        }

        public async Task<bool> CancelAllByCompanyCodeAsync(string companyCode, CancellationToken cancellationToken)
        {
            // Same pattern as the tax id version, keyed by company code; false when that company
            // has no active row.
            var sql = "UPDATE dbo.CompanyCertificates SET IsActive = 0 WHERE CompanyCode = @companyCode AND IsActive = 1";
            var parameters = new[]
            {
                new SqlParameter("@companyCode", companyCode)
            };

            return await dbContext.Database.ExecuteSqlRawAsync(sql, parameters, cancellationToken) > 0;
        }

        public async Task<bool> UpdatePaidAllByCompanyCodeAsync(string companyCode, CancellationToken cancellationToken)
        {
            // Only active rows are set to Paid, and inactive rows keep their status. Rows that are
            // already Paid still count as affected, so the result is true whenever the company has
            // any active row.
            var sql = "UPDATE dbo.CompanyCertificates SET TransactionStatus = 'Paid' WHERE CompanyCode = @companyCode AND IsActive = 1";
            var parameters = new[]
            {
                new SqlParameter("@companyCode", companyCode)
            };

            return await dbContext.Database.ExecuteSqlRawAsync(sql, parameters, cancellationToken) > 0;
        }
    }
}
