/*
 * One status recorded for a job document, identified by EtaxNo and DocumentNo, with who set it and
 * when. No relationship to JobTaskDetail is configured.
 */
namespace valdaRia.Domain.Core.Models
{
    public class JobTaskDetailHistory
    {
        public int Id { get; set; }
        public string EtaxNo { get; set; }
        public string DocumentNo { get; set; }
        public string CompanyCode { get; set; }
        public int StatusId { get; set; }
        public DateTime DateCreated { get; set; }
        public string CreatedBy { get; set; }
    }
}
