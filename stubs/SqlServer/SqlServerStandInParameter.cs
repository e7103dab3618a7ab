// Stand-in for Microsoft SQL Server (see SqlServerStandIn): the parameter its commands create. The command
// accepts any DbParameter (SqlParameter included) and binds it by name.
using System.Data;
using System.Data.Common;

namespace SqlServer
{
    public class SqlServerStandInParameter : DbParameter
    {
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType() => DbType = DbType.String;
    }
}
