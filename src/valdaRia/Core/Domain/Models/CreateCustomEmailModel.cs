namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A company's e-mail sender domains: its own (custom) and the default (basic) one.
    /// </summary>
    public class CreateCustomEmailModel
    {
        public string Custom { get; set; }
        public string Basic { get; set; }
    }
}
