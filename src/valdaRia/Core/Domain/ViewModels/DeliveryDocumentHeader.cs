/*
 * Wraps the ExchangedDocument that gives a delivery document's number and type.
 */
namespace valdaRia.Core.Domain.ViewModels
{
    public class DeliveryDocumentHeader
    {
        public ExchangedDocument ExchangedDocument { get; set; }
    }
}
