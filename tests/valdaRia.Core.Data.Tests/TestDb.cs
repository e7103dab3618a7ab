using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SqlServer;
using valdaRia.Core.Data.Configuration;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Data.Tests
{
    /// <summary>
    /// One database per test: the container built as an app builds it, on the SQL Server stand-in,
    /// with the tables created and dbo.sql loaded.
    /// </summary>
    public sealed class TestDb : IDisposable
    {
        public readonly SqlServerStandIn Connection = new SqlServerStandIn();
        public readonly IServiceCollection Services = new ServiceCollection();
        private readonly ServiceProvider provider;
        private readonly IServiceScope scope;

        public TestDb()
        {
            Services.AddValdaRiaDbContext(o => o.UseSqlite(Connection));
            Services.AddAutoMapper(cfg => { }, typeof(ValdaRiaMappingProfile));
            Services.AddLogging();
            Services.Configure<AppSettings>(o => o.Environment = "UAT");
            provider = Services.BuildServiceProvider();
            scope = provider.CreateScope();
            Context.Database.EnsureCreated();
            using var script = new StreamReader(typeof(ValdaRiaDbContext).Assembly.GetManifestResourceStream("valdaRia.Core.Data.Sql.dbo.sql"));
            Connection.LoadScript(script.ReadToEnd());
        }

        public ValdaRiaDbContext Context => Get<ValdaRiaDbContext>();

        public T Get<T>() => scope.ServiceProvider.GetRequiredService<T>();

        /// <summary>Adds the rows and saves them, then forgets them so the job reads from the database.</summary>
        public void Seed(params object[] rows)
        {
            Context.AddRange(rows);
            Context.SaveChanges();
            Context.ChangeTracker.Clear();
        }

        public void Dispose()
        {
            scope.Dispose();
            provider.Dispose();
            Connection.Dispose();
        }
    }
}
