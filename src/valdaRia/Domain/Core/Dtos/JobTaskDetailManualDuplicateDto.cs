using valdaRia.Core.Domain.Models.Enums;

namespace valdaRia.Domain.Core.Dtos
{
    /// <summary>
    /// A document number and type of a manual job that is duplicated, and where.
    /// </summary>
    public class JobTaskDetailManualDuplicateDto
    {
        public JobTaskManualDuplicateType DuplicateType { get; set; }
        public string DocumentNo { get; set; }
        public string DocumentType { get; set; }
        public string ErrorMessage { get; set; }
    }
}
