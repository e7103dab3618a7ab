/*
 * Lists the Post rows for one sub-district code.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IPostRepository : IRepository<Post>
    {
        Task<List<Post>> GetPosts(string subDistrictCode);
    }
}
