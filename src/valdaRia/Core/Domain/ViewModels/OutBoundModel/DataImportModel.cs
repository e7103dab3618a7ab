using System.Collections.Generic;

namespace valdaRia.Core.Domain.ViewModels.OutBoundModel
{
    /// <summary>
    /// A batch of deliveries to import.
    /// </summary>
    public class DataImportModel
    {
        public List<DeliveryModel> DeliveryModels { get; set; } = new();
    }
}
