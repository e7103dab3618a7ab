namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// One filter of an MUI DataGrid. Value is an object so that Json.NET gives a JArray for
    /// isAnyOf, a DateTime for an ISO date and a string or number otherwise.
    /// </summary>
    public class MuiDataGridFilterItem
    {
        public string? Field { get; set; }

        public string? Operator { get; set; }

        public object? Value { get; set; }
    }
}
