namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// One page of a Syncfusion grid: the rows, the total row count (Result and Count are what the
    /// grid's DataManager reads) and, when asked for, row counts grouped by one column.
    /// </summary>
    public class ListWithIndexOf<T>
    {
        public ListWithIndexOf(IEnumerable<T> items, int count, PagingViewModel paging)
        {
            Result = items;
            Count = count;
            Paging = paging;
        }

        public IEnumerable<T> Result { get; set; }

        public int Count { get; set; }

        public PagingViewModel Paging { get; set; }

        public IEnumerable<PropertySummaryModel>? PropertySummaries { get; set; }
    }
}
