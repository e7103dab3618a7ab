namespace valdaRia.Core.Domain.ViewModels
{
    /// <summary>
    /// How many e-mail templates a company has, and how many of them are active.
    /// </summary>
    public class EmailTemplateCountData
    {
        public int TotalTemplate { get; set; }
        public int ActiveTemplate { get; set; }
    }
}
