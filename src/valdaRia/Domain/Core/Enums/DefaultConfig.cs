namespace valdaRia.Domain.Core.Enums
{
    /// <summary>
    /// Identifies a MasterType row holding a default setting: the number is the row's Id. The rows
    /// are data, so the code names no members; pass an id as <c>(DefaultConfig)id</c>.
    /// </summary>
    public enum DefaultConfig
    {
    }
}
