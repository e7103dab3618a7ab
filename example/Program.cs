// The library as an app uses it, on the SQL Server stand-in: register it, add a company and a
// product, then list the companies as the grid asks for them.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SqlServer;
using valdaRia.Core.Data.Configuration;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

using var database = new SqlServerStandIn();
var services = new ServiceCollection();
services.AddValdaRiaDbContext(o => o.UseSqlite(database));
services.AddAutoMapper(cfg => { }, typeof(ValdaRiaMappingProfile));
services.AddLogging();
services.Configure<AppSettings>(o => o.Environment = "UAT");
using var provider = services.BuildServiceProvider();

using (var scope = provider.CreateScope())
{
    // The tables come from the EF model, the views, functions and procedures from dbo.sql.
    scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().Database.EnsureCreated();
    using var script = new StreamReader(typeof(ValdaRiaDbContext).Assembly.GetManifestResourceStream("valdaRia.Core.Data.Sql.dbo.sql"));
    database.LoadScript(script.ReadToEnd());
}

using (var scope = provider.CreateScope())
{
    var companies = scope.ServiceProvider.GetRequiredService<ICompanyRepository>();
    var products = scope.ServiceProvider.GetRequiredService<IProductRepository>();
    var companiesV2 = scope.ServiceProvider.GetRequiredService<ICompanyV2Repository>();

    var added = await companies.AddCompany(new CreateUpdateCompanyViewModel { CompanyCode = "GO00001", CompanyName = "Siam Paper", TaxId = "0105551234567", JobType = true }, "admin");
    Console.WriteLine($"AddCompany GO00001: {added}");

    added = await products.AddProduct(new ProductViewModel { CompanyCode = "GO00001", ProductCode = "INV", ProductName = "Tax invoice", IsPdf = true }, "admin", 1);
    var product = await products.GetCompanyProductByKey("GO00001", "INV", "0001");
    Console.WriteLine($"AddProduct INV: {added}, template {product.TemplateNo}, working flag {product.WorkingFlag}");

    var page = await companiesV2.GetAll(new MuiDataGridQueryOption { Page = 0, PageSize = 10 });
    Console.WriteLine($"Companies: {page.RowCount}");
    foreach (var company in page.Result)
    {
        Console.WriteLine($"  {company.Code}  {company.Name}");
    }
}
