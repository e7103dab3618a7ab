namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// The filter model of an MUI DataGrid: the filter items and the quick-filter words. Neither is
    /// ever null; a null assigned (e.g. "items": null in JSON) becomes empty.
    /// </summary>
    public class MuiDataGridFilterModel
    {
        public List<MuiDataGridFilterItem> Items { get; set => field = value ?? []; } = [];

        public string[] QuickFilterValues { get; set => field = value ?? []; } = [];
    }
}
