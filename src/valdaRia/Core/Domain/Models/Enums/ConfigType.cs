namespace valdaRia.Core.Domain.Models.Enums
{
    /// <summary>
    /// Identifies a Configuration row: the number is the row's Id (the settings live under parent
    /// 1000). The rows are data, so the code names no members; pass an id as <c>(ConfigType)id</c>.
    /// </summary>
    public enum ConfigType
    {
    }
}
