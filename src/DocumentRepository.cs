/*
 * Lists document rows without tracking, either in full or as the codes of those with an ebXML
 * symbol.
 */
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;

namespace valdaRia.Core.Data.Repository
{
    public class DocumentRepository : Repository<Document>, IDocumentRepository
    {
        public DocumentRepository(ValdaRiaDbContext context)
            : base(context) { }

        public List<Document> GetDocuments()
        {
            return Db.Documents.AsQueryable().AsNoTracking().ToList();
        }

        /// <summary>
        /// Keeps only documents whose EbXmlSymbol is neither null nor empty, and returns just their
        /// DocumentCode values.
        /// </summary>
        public List<string> GetDocumentTypeRdSupported()
        {
            return Db.Documents.AsQueryable()
                        .AsNoTracking()
                        .Where(w => !string.IsNullOrEmpty(w.EbXmlSymbol))
                        .Select(s => s.DocumentCode).ToList();
        }
    }
}
