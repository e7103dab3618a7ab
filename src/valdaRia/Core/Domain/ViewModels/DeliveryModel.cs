using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace valdaRia.Core.Domain.ViewModels
{
    /// <summary>
    /// One outbound delivery of a job: its documents and how they are delivered.
    /// </summary>
    public class DeliveryModel
    {
        public string eTaxNo { get; set; }

        /// <summary>Delivery settings (addresses, channels) as received; passed on unchanged.</summary>
        public JObject DeliveryInfo { get; set; }

        public string RefDocumentNo { get; set; }
        public List<DeliveryDocument> Documents { get; set; } = new();
    }
}
