namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// One entry of an MUI DataGrid sort model; Sort is "asc" or "desc".
    /// </summary>
    public class MuiDataGridSortItem
    {
        public string? Field { get; set; }

        public string? Sort { get; set; }
    }
}
