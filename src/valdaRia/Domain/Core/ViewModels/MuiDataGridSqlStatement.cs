using System.Data;
using Dapper;

namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// A grid query ready to run: the page query and the total-row query sharing QueryParameters.
    /// For a stored procedure DataQuery is the procedure's name, and the procedure returns the page
    /// rows and then the total.
    /// </summary>
    public class MuiDataGridSqlStatement<T>
    {
        public string DataQuery { get; set; } = "";

        public string TotalRowQuery { get; set; } = "";

        public DynamicParameters QueryParameters { get; set; } = new();

        public CommandType CommandType { get; set; } = CommandType.Text;
    }
}
