namespace valdaRia.Core.Domain.ViewModels.OutBoundModel
{
    /// <summary>
    /// Looks up a seller's latest live documents by number.
    /// </summary>
    public class DocumentSearchRequest
    {
        public string SellerTaxNo { get; set; }
        public string DocumentNo { get; set; }

        /// <summary>Only this document type; empty means any.</summary>
        public string DocumentType { get; set; }

        /// <summary>Match the number exactly instead of as a part.</summary>
        public bool SearchExact { get; set; }

        /// <summary>Only tax invoices and receipts (T01, T05, T06) that other documents can refer to.</summary>
        public bool ReferByTIV { get; set; }

        /// <summary>Leave out documents another live document already refers to.</summary>
        public bool ExcludeReferredDocument { get; set; }

        /// <summary>Load each document's items too.</summary>
        public bool IncludeItems { get; set; }
    }
}
