/*
 * Runs the grid query paths of several repositories. Syncfusion adapter requests go to Companies
 * through ICompanyRepository.GetAll. MUI DataGrid options, bound from JSON by Newtonsoft, go
 * through the V2 company, product, file import, job request, trader and job task detail
 * repositories. Each test seeds a fresh TestDb and compares codes or names joined in result order,
 * so the expected strings also fix the row order. The theories expect unknown fields and MUI
 * operators to be ignored, values with apostrophes or percent signs to match literally, and date
 * filters to cover whole days unless a time is given.
 */
using Newtonsoft.Json;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Xunit;

namespace valdaRia.Core.Data.Tests
{
    /// <summary>The grid jobs: Syncfusion requests over Companies and MUI DataGrid requests over tables.</summary>
    public class GridQueryTests
    {
        /// <summary>
        /// Every seeded row is created on this day unless a test offsets it.
        /// </summary>
        private static readonly DateTime Day = new(2024, 1, 5);

        /// <summary>An MUI request as an app binds it (Newtonsoft, so isAnyOf values are a JArray).</summary>
        private static MuiDataGridQueryOption Mui(string json) => JsonConvert.DeserializeObject<MuiDataGridQueryOption>(json);

        private static Company Company(string code, string name, bool active = true) =>
            new() { CompanyCode = code, CompanyName = name, IsActive = active, DateCreated = Day };

        /// <summary>
        /// Builds one complex predicate that joins its field predicates with the given condition.
        /// </summary>
        private static SyncfusionDataAdapterPredicate Where(string condition, params (string Field, string Op, string Value)[] items) =>
            new() { IsComplex = true, Condition = condition, Predicates = items.Select(i => new SyncfusionDataAdapterPredicate { Field = i.Field, Operator = i.Op, Value = i.Value }).ToList() };

        /// <summary>
        /// C5 is the only inactive company and must never appear; Beta O'Neil tests quoting and
        /// Gamma Alpha tests matches at the end of a name.
        /// </summary>
        private static TestDb Companies()
        {
            var db = new TestDb();
            db.Seed(Company("C1", "Alpha Trading"), Company("C2", "Beta O'Neil"), Company("C3", "Gamma Alpha"), Company("C4", "Delta"),
                Company("C5", "Alpha Old", active: false));
            return db;
        }

        /// <summary>
        /// D4 has status 1 instead of 9999, D3 is a day later, D5 belongs to company C2, and only
        /// u1 has a User row with a display name.
        /// </summary>
        private static TestDb Details()
        {
            var db = new TestDb();
            db.Seed(Company("C1", "Alpha"), new JobTask { EtaxNo = "E1", JobOrderNo = "J1", CompanyCode = "C1", DateCreated = Day });
            db.Seed(new User { UserId = "u1", CompanyCode = "C1", DisplayName = "Ann", DateCreated = Day },
                Detail("D1", "u1", "Shop A", "T380", 9999, Day), Detail("D2", "u1", "Shop A", "T380", 9999, Day.AddHours(20)),
                Detail("D3", "u2", "Shop B", "T381", 9999, Day.AddDays(1)), Detail("D4", "u3", "Shop C", "T388", 1, Day),
                Detail("D5", "u4", "Other", "T386", 9999, Day, "C2"));
            return db;
        }

        /// <summary>
        /// SellerTaxNo is T plus the last character of the seller name, so Shop A gives TA.
        /// </summary>
        private static JobTaskDetail Detail(string no, string createdBy, string seller, string type, int status, DateTime date, string company = "C1") =>
            new() { EtaxNo = "E1", DocumentNo = no, CompanyCode = company, CreatedBy = createdBy, SellerName = seller, SellerTaxNo = "T" + seller[^1],
                DocumentType = type, StatusId = status, DateCreated = date, DateDocument = date };

        [Fact]
        public async Task CompanyGetAll_FiltersSearchesSortsAndPagesActiveCompanies()
        {
            using var db = Companies();
            var request = new SyncfusionDataAdapterRequest
            {
                Skip = 1, Take = 1, RequiresCounts = true,
                Where = [Where("or", ("CompanyName", "contains", "alpha"), ("companyCode", "equal", "C2"))],
                Search = [new() { Fields = ["CompanyName", "Nope"], Key = "ha" }],
                Sorted = [new() { Name = "CompanyName", Direction = "descending" }]
            };

            // Where matches C1, C2 and C3, the search for ha keeps C1 and C3, and the unknown Nope
            // field is ignored. Sorting by name descending gives C3 then C1, and Skip 1 Take 1
            // leaves C1.
            var page = await db.Get<ICompanyRepository>().GetAll(request);

            Assert.Equal("C1", Assert.Single(page.Result).Code);
            Assert.Equal("Alpha Trading", page.Result.Single().Name);
            Assert.Equal(2, page.Count);
            request.RequiresCounts = false;
            // Without RequiresCounts, Count is the number of rows on the page, not the total.
            Assert.Equal(1, (await db.Get<ICompanyRepository>().GetAll(request)).Count);
        }

        [Theory]
        [InlineData("startswith", "Alpha", "C1")]
        [InlineData("endswith", "alpha", "C3")]
        [InlineData("notequal", "Delta", "C1,C2,C3")]
        [InlineData("equal", "Beta O'Neil", "C2")]
        [InlineData("greaterthanorequal", "Delta", "C3,C4")]
        [InlineData("lessthan", "Beta", "C1")]
        public async Task CompanyGetAll_AppliesEachSyncfusionOperatorAsData(string op, string value, string codes)
        {
            using var db = Companies();

            // Comparisons ignore case, so endswith alpha matches Gamma Alpha, and results come
            // back in code order.
            var page = await db.Get<ICompanyRepository>().GetAll(new() { Take = 10, Where = [Where("and", ("CompanyName", op, value))] });

            Assert.Equal(codes, string.Join(",", page.Result.Select(r => r.Code)));
        }

        [Theory]
        [InlineData("{sorted:[{name:'Name',direction:'descending'}]}", "C1,C2,C3,C4")]
        [InlineData("{sorted:[],where:[],search:[]}", "C1,C2,C3,C4")]
        [InlineData("{search:[{fields:['Name'],key:'x'}],where:[{isComplex:true,predicates:[{field:'Name',operator:'equal',value:'x'}]}]}", "C1,C2,C3,C4")]
        [InlineData("{where:[{field:'CompanyName',operator:'equal',value:'Delta'}]}", "C4")]
        [InlineData("{where:[{isComplex:true,predicates:[{isComplex:true,predicates:[{field:'nope',operator:'equal',value:'x'},{field:'CompanyName',operator:'equal',value:'Delta'}]}]}]}", "C4")]
        public async Task CompanyGetAll_LeavesOutWhatIsEmptyOrNamesNoColumn(string json, string codes)
        {
            using var db = Companies();
            var request = JsonConvert.DeserializeObject<SyncfusionDataAdapterRequest>(json);
            // Take is set here because the JSON leaves it out.
            request.Take = 10;

            var page = await db.Get<ICompanyRepository>().GetAll(request);

            // Name is not a company column, so sorts, searches and predicates on it are ignored. A
            // plain predicate works at the top level, and inside a nested group an unknown field
            // is dropped while the others still apply.
            Assert.Equal(codes, string.Join(",", page.Result.Select(r => r.Code)));
        }

        [Fact]
        public async Task CompanyGetAll_WithoutFilterOrSortListsActiveCompaniesByCode()
        {
            using var db = Companies();

            var page = await db.Get<ICompanyRepository>().GetAll(new() { Take = 10, RequiresCounts = true });

            Assert.Equal("C1,C2,C3,C4", string.Join(",", page.Result.Select(r => r.Code)));
            Assert.Equal(4, page.Count);
        }

        [Fact]
        public async Task CompanyV2GetAll_FiltersAndSortsTheAliasedColumns()
        {
            using var db = Companies();

            var page = await db.Get<ICompanyV2Repository>().GetAll(Mui(
                "{page:0,pageSize:2,sortModel:[{field:'code',sort:'desc'}],filterModel:{items:[{field:'name',operator:'contains',value:'alpha'}]}}"));

            // The MUI fields code and name map to the company columns; contains alpha gives C1 and
            // C3, sorted by code descending.
            Assert.Equal("C3,C1", string.Join(",", page.Result.Select(r => r.Code)));
            Assert.Equal(2, page.RowCount);
        }

        [Fact]
        public async Task ProductV2GetAll_PagesTheCompanysProductsAndGetAllByCompanyIdListsThem()
        {
            using var db = new TestDb();
            db.Seed(Enumerable.Range(1, 5).Select(i => (object)new Product { CompanyCode = i < 5 ? "C1" : "C2", ProductCode = "P" + i, TemplateNo = "0001", ProductName = "Product " + i, DateCreated = Day }).ToArray());
            var repository = db.Get<IProductV2Repository>();

            // page is zero-based, so page 1 with size 3 skips the first three C1 products and
            // leaves only P4.
            var page = await repository.GetAll(Mui("{page:1,pageSize:3,sortModel:[{field:'productCode',sort:'asc'}]}"), "C1");
            var all = await repository.GetAllByCompanyId("C1");

            Assert.Equal("P4", Assert.Single(page.Result).ProductCode);
            Assert.Equal(4, page.RowCount);
            Assert.Equal((3, 3), (page.Paging.Take, page.Paging.Skip));
            Assert.Equal(4, all.RowCount);
            Assert.Equal(["P1", "P2", "P3", "P4"], all.Result.Select(p => p.ProductCode).Order());
        }

        [Fact]
        public async Task FileImportHistory_ListsTheCompanysFilesOfOneExtensionNewestLast()
        {
            using var db = new TestDb();
            db.Seed(History("a.csv", "csv", Day.AddDays(1)), History("b.csv", "csv", Day), History("a.csv", "csv", Day.AddDays(2)),
                History("a.xlsx", "xlsx", Day), History("a.csv", "csv", Day, "C2"));
            var repository = db.Get<IFileImportHistoryRepository>();

            // Without a sort the files come oldest first, leaving out the xlsx file and company
            // C2's file.
            var all = await repository.GetAllAsync("C1", "csv", Mui("{pageSize:10}"));
            var byName = await repository.GetListByInputFileNameAsync("C1", "a.csv", "csv", Mui("{pageSize:10,sortModel:[{field:'dateCreated',sort:'desc'}]}"));

            Assert.Equal(["b.csv", "a.csv", "a.csv"], all.Result.Select(h => h.InputFileName));
            Assert.Equal(3, all.RowCount);
            Assert.Equal([Day.AddDays(2), Day.AddDays(1)], byName.Result.Select(h => h.DateCreated));
            Assert.Equal(2, byName.RowCount);
        }

        private static FileImportHistory History(string name, string extension, DateTime date, string company = "C1") =>
            new() { CompanyCode = company, InputFileName = name, FileExtension = extension, DateCreated = date };

        [Fact]
        public async Task JobRequestSummaries_ListTheCompanysRequests()
        {
            using var db = new TestDb();
            db.Seed(Request("C1", "line-1", 1), Request("C1", "line-2", 2), Request("C2", "line-3", 1));

            // The isAnyOf values are strings compared with an integer status, and only line-2 has
            // status 2 or 3 within C1.
            var page = await db.Get<IJobTaskRequestsRepository>().GetJobRequestSummaries("C1",
                Mui("{pageSize:10,filterModel:{items:[{field:'statusId',operator:'isAnyOf',value:['2','3']}]}}"));

            Assert.Equal("line-2", Assert.Single(page.Result).LineUserId);
            Assert.Equal("https://docs.example/line-2", page.Result.Single().DocumentUri);
            Assert.Equal(1, page.RowCount);
        }

        private static JobTaskRequests Request(string company, string user, int status) =>
            new() { JobTaskRequestId = Guid.NewGuid(), CompanyCode = company, LineUserId = user, StatusId = status, DateCreated = Day, DocumentUri = new Uri("https://docs.example/" + user) };

        [Fact]
        public async Task TraderRegistration_PagesByTimestamp()
        {
            using var db = new TestDb();
            db.Seed(Enumerable.Range(1, 7).Select(i => (object)new TraderRegistration { TaxId = "T" + i, CompanyName = "Trader " + i, ProfileCode = "P" + i, Timestamp = Day.AddDays(-i) }).ToArray());

            // With page 2 and size 3 six rows are skipped; with the oldest timestamp first, the
            // only row left is T1, the newest.
            var page = await db.Get<ITraderRegistrationRepository>().GetTraderRegistration(Mui("{page:2,pageSize:3}"));

            Assert.Equal("T1", Assert.Single(page.Result).TaxId);
            Assert.Equal(7, page.RowCount);
        }

        [Fact]
        public async Task CreatedByDropdown_ListsDistinctCreatorsOfTheDateRangeWithTheirNames()
        {
            using var db = Details();

            // The date bounds keep D1, D2 (20:00 still counts as the 5th) and D4, but the
            // sellerName item does not narrow the list, since u1 sells only as Shop A and is still
            // listed. u3 has no User row, so its id is also shown as the name.
            var items = await db.Get<IJobTaskDetailRepository>().GetJobTaskDetailCreatedByDropdownItemsAsync("C1", Mui(
                "{pageSize:10,filterModel:{items:[{field:'dateCreated',operator:'onOrAfter',value:'2024-01-05'},{field:'dateCreated',operator:'onOrBefore',value:'2024-01-05'},{field:'sellerName',operator:'equals',value:'Shop C'}]}}"));

            Assert.Equal([new TextValue { Text = "Ann", Value = "u1" }, new TextValue { Text = "u3", Value = "u3" }], items);
        }

        [Fact]
        public async Task SellerDropdown_ListsDistinctSellersMatchingTheQuickFilter()
        {
            using var db = Details();

            // after 2024-01-04 starts on the 5th; every quick filter word must match, and only
            // Shop A contains both shop and a.
            var items = await db.Get<IJobTaskDetailRepository>().GetJobTaskDetailSellerNameDropdownItemsAsync("C1", Mui(
                "{pageSize:10,filterModel:{items:[{field:'dateCreated',operator:'after',value:'2024-01-04'}],quickFilterValues:['shop','a']}}"));

            Assert.Equal([new TextValue { Text = "Shop A", Value = "TA" }], items);
        }

        [Fact]
        public async Task DocumentTypeDropdown_ListsDistinctTypesOfCompletedDocumentsOfTheDay()
        {
            using var db = Details();

            // D1, D2 and D4 are dated the 5th, the documentType item does not narrow the list, and
            // D4 with status 1 is left out, so only T380 remains.
            var items = await db.Get<IJobTaskDetailRepository>().GetJobTaskDetailDocumentTypeDropdownItemsAsync("C1", Mui(
                "{pageSize:10,filterModel:{items:[{field:'dateDocument',operator:'is',value:'2024-01-05'},{field:'documentType',operator:'equals',value:'T381'}]}}"));

            Assert.Equal([new TextValue { Text = "T380", Value = "T380" }], items);
        }

        [Theory]
        [InlineData("{field:'nope',operator:'equals',value:'x'}", "C1,C2,C3,C4")]
        [InlineData("{field:'name',operator:'equals',value:\"Beta O'Neil\"}", "C2")]
        [InlineData("{field:'name',operator:'contains',value:'%'}", "")]
        [InlineData("{field:'code',operator:'isAnyOf',value:['C2','C4','C9']}", "C2,C4")]
        [InlineData("{field:'code',operator:'isAnyOf',value:[]}", "C1,C2,C3,C4")]
        [InlineData("{field:'name',operator:'startsWith',value:'alpha'}", "C1")]
        [InlineData("{field:'name',operator:'isEmpty'}", "")]
        [InlineData("{field:'code',operator:'!=',value:'C1'}", "C2,C3,C4")]
        [InlineData("{field:'code',operator:'unknown',value:'C3'}", "C1,C2,C3,C4")]
        public async Task MuiFilter_OnlyKnownFieldsAndOperatorsFilterAndValuesStayData(string item, string codes)
        {
            using var db = Companies();

            // % matches only a literal percent sign, an empty isAnyOf does not filter, != works
            // like not equal, and unknown fields or operators are ignored.
            var page = await db.Get<ICompanyV2Repository>().GetAll(Mui("{pageSize:10,filterModel:{items:[" + item + "]}}"));

            Assert.Equal(codes, string.Join(",", page.Result.Select(r => r.Code)));
            // With pageSize 10 every match fits on one page, so RowCount equals the rows returned.
            Assert.Equal(page.Result.Count(), page.RowCount);
        }

        [Theory]
        [InlineData("is", "2024-01-05", "a,b")]
        [InlineData("not", "2024-01-05", "c,z")]
        [InlineData("after", "2024-01-05", "c")]
        [InlineData("onOrAfter", "2024-01-05", "a,b,c")]
        [InlineData("before", "2024-01-05", "z")]
        [InlineData("onOrBefore", "2024-01-05", "a,b,z")]
        [InlineData("onOrBefore", "2024-01-05T10:30:00", "a,z")]
        [InlineData("is", "not a date", "a,b,c,z")]
        public async Task MuiFilter_DateBoundsCoverWholeDays(string op, string value, string files)
        {
            using var db = new TestDb();
            // z is one minute before the day, a is at its start, b is 20:00 the same day and c is
            // the next day.
            db.Seed(History("z", "csv", Day.AddMinutes(-1)), History("a", "csv", Day), History("b", "csv", Day.AddHours(20)), History("c", "csv", Day.AddDays(1)));

            var page = await db.Get<IFileImportHistoryRepository>().GetAllAsync("C1", "csv", Mui(
                "{pageSize:10,sortModel:[{field:'inputFileName'}],filterModel:{items:[{field:'dateCreated',operator:'" + op + "',value:'" + value + "'}]}}"));

            // A date alone covers the whole day, so onOrBefore 2024-01-05 includes b. With 10:30
            // given, b at 20:00 drops out, and a value that is not a date does not filter.
            Assert.Equal(files, string.Join(",", page.Result.Select(h => h.InputFileName)));
        }

        [Theory]
        [InlineData("['alpha']", "C1,C3")]
        [InlineData("['alpha','trad']", "C1")]
        [InlineData("['C3','gamma']", "C3")]
        [InlineData("['100%']", "")]
        public async Task MuiQuickFilter_EveryWordMatchesSomeColumn(string words, string codes)
        {
            using var db = Companies();

            // Each word must match some column: C3 matches gamma in its name and C3 in its code.
            // 100% matches nothing because % is literal.
            var page = await db.Get<ICompanyV2Repository>().GetAll(Mui("{pageSize:10,filterModel:{quickFilterValues:" + words + "}}"));

            Assert.Equal(codes, string.Join(",", page.Result.Select(r => r.Code)));
        }

        [Theory]
        [InlineData("[{field:'name',sort:'desc'}]", "C3,C4,C2,C1")]
        [InlineData("[{field:'name',sort:'asc'}]", "C1,C2,C4,C3")]
        [InlineData("[{field:'name',sort:'desc; DROP TABLE Companies'}]", "C1,C2,C4,C3")]
        [InlineData("[{field:'nope',sort:'desc'}]", "C1,C2,C3,C4")]
        public async Task MuiSort_OnlyKnownFieldsAscendingUnlessDesc(string sort, string codes)
        {
            using var db = Companies();

            // Any sort value other than desc sorts ascending, so the extra text after desc has no
            // effect, and an unknown field keeps the default code order.
            var page = await db.Get<ICompanyV2Repository>().GetAll(Mui("{pageSize:10,sortModel:" + sort + "}"));

            Assert.Equal(codes, string.Join(",", page.Result.Select(r => r.Code)));
        }
    }
}
