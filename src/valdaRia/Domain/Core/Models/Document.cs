namespace valdaRia.Domain.Core.Models
{
    public class Document
    {
        public string DocumentCode { get; set; }
        public string DocumentName { get; set; }
        /// <summary>
        /// Symbol of the type in the RD's ebXML; empty when the RD does not take the type.
        /// </summary>
        public string EbXmlSymbol { get; set; }
    }
}
