namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// A dropdown item. A record, so two items with the same text and value are equal and
    /// Distinct removes repeats.
    /// </summary>
    public record TextValue
    {
        public string Text { get; set; }
        public string Value { get; set; }
    }
}
