namespace valdaRia.Core.Domain.ViewModels
{
    /// <summary>
    /// The identity of an exchanged document: Id is the document number, TypeCode the document
    /// type (T01, T05, ...), matched against JobTaskDetail.DocumentNo and DocumentType.
    /// </summary>
    public class ExchangedDocument
    {
        public string Id { get; set; }
        public string TypeCode { get; set; }
    }
}
