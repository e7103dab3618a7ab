using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A row of [dbo].[JobTaskRequests] as the request grid shows it. The Guid key is left out:
    /// Dapper reads a uniqueidentifier only into a Guid and a text column only into a string.
    /// </summary>
    public class JobTaskRequestSummary
    {
        public string CompanyCode { get; set; }
        public string LiffId { get; set; }
        public string LineUserId { get; set; }
        public string DocumentUri { get; set; }
        public int StatusId { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
