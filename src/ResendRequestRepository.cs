/*
 * Gives resend requests the inherited generic repository operations over the shared context and
 * adds no members of its own.
 */
using Microsoft.EntityFrameworkCore;
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Mapster;

namespace valdaRia.Core.Data.Repository
{
    public class ResendRequestRepository : Repository<ResendRequest>, IResendRequestRepository
    {
        public ResendRequestRepository(ValdaRiaDbContext context) : base(context) { }
    }
}
