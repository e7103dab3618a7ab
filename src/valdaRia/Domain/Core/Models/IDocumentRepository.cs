/*
 * Extends the generic Document repository with two reads: a list of Document rows and a list of
 * document type strings.
 */
using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Domain.Core.Models
{
    public interface IDocumentRepository : IRepository<Document>
    {
        List<Document> GetDocuments();
        List<string> GetDocumentTypeRdSupported();
    }
}
