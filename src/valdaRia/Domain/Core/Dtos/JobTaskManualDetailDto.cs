namespace valdaRia.Domain.Core.Dtos
{
    /// <summary>
    /// One document of a manual job.
    /// </summary>
    public class JobTaskManualDetailDto
    {
        public string CompanyCode { get; set; }
        public string DocumentNo { get; set; }
        public string DocumentType { get; set; }
    }
}
