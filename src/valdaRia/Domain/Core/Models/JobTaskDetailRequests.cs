/*
 * Ties one request to a job document by EtaxNo and DocumentNo. The Guid JobTaskRequestId cannot be
 * null, so its link to JobTaskRequests is required.
 */
namespace valdaRia.Domain.Core.Models
{
    public class JobTaskDetailRequests
    {
        public int Id { get; set; }
        public Guid JobTaskRequestId { get; set; }
        public string EtaxNo { get; set; }
        public string DocumentNo { get; set; }
        public JobTaskRequests JobTaskRequests { get; set; }
    }
}
