using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace valdaRia.Core.Domain.ViewModels
{
    /// <summary>
    /// A document of a delivery: its header (number and type), its lines and the spreadsheet
    /// rows it was imported from.
    /// </summary>
    public class DeliveryDocument
    {
        public DeliveryDocumentHeader Header { get; set; }

        /// <summary>The document's lines as received; passed on unchanged.</summary>
        public JArray Details { get; set; }

        /// <summary>The spreadsheet rows the document came from; merged documents keep all rows.</summary>
        public List<JObject> ExcelMetadata { get; set; } = new();
    }
}
