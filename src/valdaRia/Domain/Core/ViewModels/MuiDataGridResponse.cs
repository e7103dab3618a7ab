namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// One page of an MUI DataGrid in server mode: the page rows and the total row count.
    /// </summary>
    public class MuiDataGridResponse<T>
    {
        public MuiDataGridResponse(IEnumerable<T> rows, int rowCount, PagingViewModel paging)
        {
            Result = rows;
            RowCount = rowCount;
            Paging = paging;
        }

        public IEnumerable<T> Result { get; set; }

        public int RowCount { get; set; }

        public PagingViewModel Paging { get; set; }
    }
}
