namespace valdaRia.Core.Data.Repository
{
    /// <summary>
    /// A configuration value; its Id is a ConfigType value.
    /// </summary>
    public class Configuration
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public string Value { get; set; }
    }
}
