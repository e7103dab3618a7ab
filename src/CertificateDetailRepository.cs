/*
 * Gives read-only queries over certificate details for one company profile. Both queries use
 * AsNoTracking, so edits to the returned entities are not saved by a later SaveChanges unless they
 * are attached again.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository
{
    public class CertificateDetailRepository : ICertificateDetailRepository
    {
        private readonly ValdaRiaDbContext _dbContext;

        public CertificateDetailRepository(ValdaRiaDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Returns every certificate for the profile, active or not, and an empty list when there
        /// are none.
        /// </summary>
        public Task<List<CertificateDetail>> GetByCompanyByProfileIdAsync(int companyProfileId, CancellationToken cancellationToken)
        {
            return _dbContext.CertificateDetails
                .AsNoTracking()
                .Where(c => c.CompanyProfileId == companyProfileId)
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// FirstOrDefault runs with no ordering, so if several active rows exist, the query does
        /// not fix which one is returned. The result is null when no row is active.
        /// </summary>
        public Task<CertificateDetail> GetActiveByProfileIdAsync(int companyProfileId, CancellationToken cancellationToken)
        {
            return _dbContext.CertificateDetails
                .AsNoTracking()
                .Where(c => c.CompanyProfileId == companyProfileId && c.IsActive == true)
                .FirstOrDefaultAsync(cancellationToken);
        }
    }
}
