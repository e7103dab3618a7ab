using System.Collections.Generic;

namespace valdaRia.Domain.Core.Dtos
{
    /// <summary>
    /// A job entered by hand: its company and the documents it holds.
    /// </summary>
    public class JobTaskManualDto
    {
        public string CompanyCode { get; set; }
        public List<JobTaskManualDetailDto> JobTaskDetails { get; set; } = new();
    }
}
