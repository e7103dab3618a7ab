namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// The window of rows a grid page shows: Take rows after the first Skip rows.
    /// </summary>
    public class PagingViewModel
    {
        public PagingViewModel(int take, int skip, string? orderBy = null)
        {
            Take = take;
            Skip = skip;
            OrderBy = orderBy;
        }

        public int Take { get; set; }

        public int Skip { get; set; }

        /// <summary>
        /// The order the page was read in, when the caller states one.
        /// </summary>
        public string? OrderBy { get; set; }
    }
}
