/*
 * Reads the posts for one subdistrict code without change tracking.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    public class PostRepository : Repository<Post>, IPostRepository
    {
        public PostRepository(ValdaRiaDbContext context)
            : base(context)
        {

        }
        public Task<List<Post>> GetPosts(string subDistrictCode)
        {
            // Returns the query task without awaiting it. An unmatched code yields an empty list.
            return DbSet.AsNoTracking().Where(w => w.SubDistrictCode == subDistrictCode).ToListAsync();
        }
    }


}
