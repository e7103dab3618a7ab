// Stand-in for Microsoft SQL Server (see SqlServerStandIn): a transaction of the in-memory SQLite database
// whose Connection is the stand-in, so EF Core's UseTransaction and Dapper accept it.
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class SqlServerStandInTransaction : DbTransaction
    {
        private readonly SqlServerStandIn _standIn;

        internal SqlServerStandInTransaction(SqlServerStandIn standIn, SqliteTransaction inner)
        {
            _standIn = standIn;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; }

        /// <summary>The stand-in while the transaction is pending, null once it is committed or rolled back.</summary>
        protected override DbConnection DbConnection => Inner.Connection == null ? null : _standIn;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override bool SupportsSavepoints => true;

        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
        public override void Save(string savepointName) => Inner.Save(savepointName);
        public override void Rollback(string savepointName) => Inner.Rollback(savepointName);
        public override void Release(string savepointName) => Inner.Release(savepointName);

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
