using System;

namespace valdaRia.Core.Domain.ViewModels
{
    /// <summary>
    /// A row of [dbo].[TraderRegistrations] as the registration grid shows it.
    /// </summary>
    public class TraderRegistrationViewModel
    {
        public string TaxId { get; set; }
        public string CompanyName { get; set; }
        public string ProfileCode { get; set; }
        public bool? IsAccepted { get; set; }
        public bool? IsActive { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
