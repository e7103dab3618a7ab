/*
 * Builds the EF Core model for the whole data set. It exposes DbSets for the entities queried
 * directly, and registers in OnModelCreating the entities that repositories reach through
 * Set<T>(). ConfigureConventions runs before OnModelCreating and fixes column optionality and
 * decimal type for every entity. OnModelCreating then names keys the conventions cannot find,
 * overrides table names, links tables through non-primary keys, and maps keyless types to views or
 * a query. NEWID() in the Company mapping is SQL Server syntax.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace valdaRia.Domain.Core.Models
{
    /// <summary>
    /// The application's database. The provider is chosen by the caller of AddValdaRiaDbContext.
    /// </summary>
    public class ValdaRiaDbContext : DbContext
    {
        /// <summary>
        /// The options come from the caller; the constructor only passes them to DbContext.
        /// </summary>
        public ValdaRiaDbContext(DbContextOptions<ValdaRiaDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// Each DbSet's property name becomes its entity's table name unless ToTable overrides it,
        /// as it does for Products.
        /// </summary>
        public DbSet<ApiKey> ApiKeys { get; set; }
        public DbSet<CertificateDetail> CertificateDetails { get; set; }
        public DbSet<Company> Companies { get; set; }
        public DbSet<CompanyCertificate> CompanyCertificates { get; set; }
        public DbSet<CompanyCustomEmailDomain> CompanyCustomEmailDomains { get; set; }
        public DbSet<CompanyProfile> CompanyProfiles { get; set; }
        public DbSet<CompanyStorageProvider> CompanyStorageProviders { get; set; }
        public DbSet<D365IntegrationScenario> D365IntegrationScenarios { get; set; }
        public DbSet<District> Districts { get; set; }
        public DbSet<Document> Documents { get; set; }
        public DbSet<EmailDeliveryReport> EmailDeliveryReports { get; set; }
        public DbSet<EventLog> EventLogs { get; set; }
        public DbSet<JobTaskDetailItem> JobTaskDetailItems { get; set; }
        public DbSet<JobTaskDetail> JobTaskDetails { get; set; }
        public DbSet<JobTask> JobTasks { get; set; }
        /// <summary>
        /// Named in the singular, so the table is LineLiffAddress.
        /// </summary>
        public DbSet<LineLiffAddress> LineLiffAddress { get; set; }
        public DbSet<MasterType> MasterTypes { get; set; }
        public DbSet<Post> Posts { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<Province> Provinces { get; set; }
        public DbSet<ReportVat> ReportVats { get; set; }
        public DbSet<SmsdeliveryReport> SmsdeliveryReports { get; set; }
        public DbSet<SubDistrict> SubDistricts { get; set; }
        public DbSet<SubscriptionDetailItem> SubscriptionDetailItems { get; set; }
        public DbSet<SubscriptionDetail> SubscriptionDetails { get; set; }
        public DbSet<TemplateToken> TemplateTokens { get; set; }
        public DbSet<TraderRegistration> TraderRegistrations { get; set; }
        public DbSet<UserAuthorization> UserAuthorizations { get; set; }
        public DbSet<User> Users { get; set; }
        /// <summary>
        /// Inside this namespace, Version is the model class and not System.Version.
        /// </summary>
        public DbSet<Version> Versions { get; set; }
        public DbSet<VwEmailDeliveryReport> VwEmailDeliveryReports { get; set; }
        public DbSet<VwReportDateDocument> VwReportDateDocuments { get; set; }
        public DbSet<VwReportTax> VwReportTaxes { get; set; }
        public DbSet<VwReportVat> VwReportVats { get; set; }
        public DbSet<WebHookActivity> WebHookActivities { get; set; }

        /// <summary>
        /// Columns follow the database, not the C# annotations: a text column or a reference is
        /// optional unless it is part of a key, and a decimal column is the database's decimal(18,2).
        /// </summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // Without this removal, a string property lacking ? in a nullable-enabled file would
            // become a required column.
            configurationBuilder.Conventions.Remove(typeof(NonNullableReferencePropertyConvention));
            configurationBuilder.Conventions.Remove(typeof(NonNullableNavigationConvention));
            // Precision 18 and scale 2 allow 16 digits before the point and 2 after, so the
            // largest value is 9,999,999,999,999,999.99.
            configurationBuilder.Properties<decimal>().HaveColumnType("decimal(18,2)");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Entities the repositories reach only through Set<T>().
            modelBuilder.Entity<valdaRia.Core.Data.Repository.Configuration>();
            // With no DbSet, each entity here takes its class name as its table name, such as
            // EmailTemplate or Status. Each takes a key found by convention: Id, or the type name
            // plus Id.
            modelBuilder.Entity<CpaSetting>();
            modelBuilder.Entity<Customer>();
            modelBuilder.Entity<EmailTemplate>();
            modelBuilder.Entity<EmailTemplateContent>();
            modelBuilder.Entity<EmailTemplateSetting>();
            // ToTable supplies a plural table name, which the class-name default would not give.
            modelBuilder.Entity<FileImportHistory>().ToTable("FileImportHistories");
            modelBuilder.Entity<JobTaskDetailHistory>();
            modelBuilder.Entity<Language>();
            modelBuilder.Entity<PdfTemplate>();
            modelBuilder.Entity<PdfTemplateSetting>();
            modelBuilder.Entity<RdDeliveryReport>();
            modelBuilder.Entity<RdProfile>();
            modelBuilder.Entity<RdResponseLog>();
            modelBuilder.Entity<RequestLog>().ToTable("RequestLogs");
            modelBuilder.Entity<ResendRequest>();
            modelBuilder.Entity<RunningNumberSetting>();
            modelBuilder.Entity<Status>();
            modelBuilder.Entity<Subscription>();
            modelBuilder.Entity<TransactionCalculateHistories>();

            modelBuilder.Entity<Company>(entity =>
            {
                // CompanyCode does not fit the key convention, so the key is named here. While
                // GuId holds its CLR default, EF leaves it out of the INSERT so that NEWID() fills
                // it, then reads the value back.
                entity.HasKey(e => e.CompanyCode);
                // The database gives each new company its GuId.
                entity.Property(e => e.GuId).HasDefaultValueSql("NEWID()");
            });
            // CertificateId, DocumentCode and AddressId are neither Id nor the type name plus Id,
            // so these keys must be set explicitly.
            modelBuilder.Entity<CompanyCertificate>().HasKey(e => e.CertificateId);
            modelBuilder.Entity<Document>().HasKey(e => e.DocumentCode);
            modelBuilder.Entity<LineLiffAddress>().HasKey(e => e.AddressId);
            // Replaces the table name Products that the DbSet name would otherwise give.
            modelBuilder.Entity<Product>().ToTable("products");

            // Province, District, SubDistrict and Post are chained by code. Each child names its
            // parent through a navigation, and WithMany() adds no collection on the parent side.
            modelBuilder.Entity<Province>().HasKey(e => e.ProvinceCode);
            modelBuilder.Entity<District>(entity =>
            {
                entity.HasKey(e => e.DistrictCode);
                entity.HasOne(e => e.ProvinceCodeNavigation).WithMany().HasForeignKey(e => e.ProvinceCode);
            });
            modelBuilder.Entity<SubDistrict>(entity =>
            {
                entity.HasKey(e => e.SubDistrictCode);
                entity.HasOne(e => e.DistrictCodeNavigation).WithMany().HasForeignKey(e => e.DistrictCode);
            });
            modelBuilder.Entity<Post>()
                .HasOne(e => e.SubDistrictCodeNavigation).WithMany().HasForeignKey(e => e.SubDistrictCode);

            modelBuilder.Entity<User>()
                .HasOne(e => e.CompanyCodeNavigation).WithMany().HasForeignKey(e => e.CompanyCode);

            // A job's documents carry its EtaxNo; a document's items and e-mail reports carry its
            // EtaxNo and DocumentNo.
            modelBuilder.Entity<JobTask>()
                .HasMany(e => e.JobTaskDetails).WithOne()
                .HasForeignKey(e => e.EtaxNo).HasPrincipalKey(e => e.EtaxNo);
            // As with JobTask.EtaxNo above, HasPrincipalKey makes the (EtaxNo, DocumentNo) pair an
            // alternate key. EF then requires both values, keeps the pair unique, and rejects
            // changes to either on a tracked row.
            modelBuilder.Entity<JobTaskDetail>()
                .HasMany(e => e.JobTaskDetailItems).WithOne()
                .HasForeignKey(e => new { e.ETaxNo, e.DocumentNo }).HasPrincipalKey(e => new { e.EtaxNo, e.DocumentNo });
            // Reuses the same alternate key, so EmailDeliveryReport.JobTaskDetail loads the
            // document whose EtaxNo and DocumentNo equal the report's pair.
            modelBuilder.Entity<EmailDeliveryReport>()
                .HasOne(e => e.JobTaskDetail).WithMany()
                .HasForeignKey(e => new { e.EtaxNo, e.DocumentNo }).HasPrincipalKey(e => new { e.EtaxNo, e.DocumentNo });

            // JobTaskRequestId is neither Id nor JobTaskRequestsId, so the key is named here.
            modelBuilder.Entity<JobTaskRequests>().HasKey(e => e.JobTaskRequestId);
            // The foreign key is a non-nullable Guid, so EF treats this relationship as required.
            modelBuilder.Entity<JobTaskDetailRequests>()
                .HasOne(e => e.JobTaskRequests).WithMany().HasForeignKey(e => e.JobTaskRequestId);

            // Keyless types are never tracked, so SaveChanges cannot insert, update or delete
            // their rows.
            modelBuilder.Entity<VwReportVat>().HasNoKey().ToView("vwReportVats");
            // EF maps one view to one keyless entity type, so the second reader of the view
            // queries it.
            modelBuilder.Entity<ReportVat>().HasNoKey().ToSqlQuery("SELECT * FROM vwReportVats");
            // Without ToView, EF would take DbSet names such as VwReportTaxes as table names.
            modelBuilder.Entity<VwReportTax>().HasNoKey().ToView("vwReportTax");
            modelBuilder.Entity<VwEmailDeliveryReport>().HasNoKey().ToView("vwEmailDeliveryReports");
            modelBuilder.Entity<VwReportDateDocument>().HasNoKey().ToView("vwReportDateDocuments");
        }
    }
}
