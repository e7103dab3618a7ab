namespace valdaRia.Domain.Core.Models
{
    /// <summary>
    /// One e-tax job; EtaxNo identifies it.
    /// </summary>
    public class JobTask
    {
        public int Id { get; set; }
        public string EtaxNo { get; set; }
        public string JobOrderNo { get; set; }
        public string CompanyCode { get; set; }
        public int StatusId { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateRegenerated { get; set; }
        /// <summary>
        /// The job's documents, by EtaxNo.
        /// </summary>
        public ICollection<JobTaskDetail> JobTaskDetails { get; set; } = new List<JobTaskDetail>();
    }
}
