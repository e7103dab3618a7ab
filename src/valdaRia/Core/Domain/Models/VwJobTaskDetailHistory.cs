/*
 * A flat row of the history view with no behaviour: a document's identifiers, company, type,
 * status number, creation time and its count of history entries.
 */
using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A document with its history (view dbo.vwJobTaskDetailHistory).
    /// </summary>
    public class VwJobTaskDetailHistory
    {
        public string ETaxNo { get; set; }
        public string DocumentNo { get; set; }
        public string CompanyCode { get; set; }
        public string DocumentType { get; set; }
        public int StatusId { get; set; }
        public DateTime DateCreated { get; set; }
        public int HistoryCount { get; set; }
    }
}
