/*
 * Adds the application's EF Core context and its repository and event-store services to the
 * dependency-injection container. AddValdaRiaDbContext is the public entry point. It first adds
 * every interface-to-implementation mapping through RegisterDatabaseService and then adds the
 * context using the caller's options callback. Every registration is scoped, so all services
 * resolved within one scope receive the same context instance. The services are only built when
 * they are resolved, so the order of registration does not affect construction.
 */
using valdaRia.Core.Data.Repository;
using valdaRia.Core.Data.Repository.V2;
using valdaRia.Core.Data.UoW;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Domain.Core.Events;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.EntityFrameworkCore.EventSourcing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace valdaRia.Core.Data.Configuration
{
    public static class ContextConfiguration
    {
        /// <summary>
        /// The caller's optionAction chooses the database provider and connection for the context.
        /// It returns the same collection, so calls can be chained.
        /// </summary>
        public static IServiceCollection AddValdaRiaDbContext(this IServiceCollection services, Action<DbContextOptionsBuilder> optionAction)
        {
            RegisterDatabaseService(services);

            // The context and its options are both scoped, so the options are built once for each
            // scope rather than once for the whole application. A repository resolved in that
            // scope is given that single context instance.
            services.AddDbContext<ValdaRiaDbContext>(optionAction, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            return services;
        }

        private static void RegisterDatabaseService(IServiceCollection services)
        {
            // Only the concrete UnitOfWork is registered here. ICommonUnitOfWork, on the next
            // line, is forwarded to it rather than created separately.
            services.AddScoped<IUnitOfWork, UnitOfWork>();

            // Resolving ICommonUnitOfWork returns the same scoped IUnitOfWork object, cast to the
            // other interface. If that object does not implement ICommonUnitOfWork, the cast
            // throws InvalidCastException when the service is resolved, not at startup.
            services.AddScoped<ICommonUnitOfWork>(sp => (ICommonUnitOfWork)sp.GetRequiredService<IUnitOfWork>());

            services.AddScoped<IStatusRepository, StatusRepository>();
            services.AddScoped<ITransferRepository, TransferRepository>();
            services.AddScoped<IEventStoreRepository, EventStoreRepository>();
            // IEventStore is scoped like the repositories. It therefore shares the scope's context
            // with EventStoreRepository and the unit of work.
            services.AddScoped<IEventStore, SqlEventStore>();
            services.AddScoped<IStoreProcedureRepository, StoreProcedureRepository>();
            services.AddScoped<IDocumentRepository, DocumentRepository>();
            services.AddScoped<ID365IntegrationScenarioRepository, D365IntegrationScenarioRepository>();
            services.AddScoped<IJobTaskRepository, JobTaskRepository>();
            services.AddScoped<IJobTaskDetailRepository, JobTaskDetailRepository>();
            services.AddScoped<IProductRepository, ProductRepository>();
            services.AddScoped<IUserAuthorizationRepository, UserAuthorizationRepository>();
            services.AddScoped<IUserRepository, UserRepository>();
            services.AddScoped<ICompanyRepository, CompanyRepository>();
            services.AddScoped<ICompanyProfileRepository, CompanyProfileRepository>();
            services.AddScoped<IEmailDeliveryReportRepository, EmailDeliveryReportRepository>();
            services.AddScoped<IFileImportHistoryRepository, FileImportHistoryRepository>();
            services.AddScoped<IRdDeliveryReportRepository, RdDeliveryReportRepository>();
            services.AddScoped<IRdResponseLogRepository, RdResponseLogRepository>();
            // ITraderRegistrationRepository is added again further down. With AddScoped, both
            // entries are kept: a single resolution returns the later one, and IEnumerable of the
            // interface returns both.
            services.AddScoped<ITraderRegistrationRepository, TraderRegistrationRepository>();
            services.AddScoped<IReportRepository, ReportRepository>();
            services.AddScoped<IConfigurationRepository, ConfigurationRepository>();
            services.AddScoped<IRequestLogRepository, RequestLogRepository>();
            services.AddScoped<ITemplateTokenRepository, TemplateTokenRepository>();
            services.AddScoped<IProvinceRepository, ProvinceRepository>();
            services.AddScoped<IDistrictRepository, DistrictRepository>();
            services.AddScoped<ISubDistrictRepository, SubDistrictRepository>();
            services.AddScoped<IPostRepository, PostRepository>();
            services.AddScoped<ISmsDeliveryReportRepository, SmsDeliveryReportRepository>();
            services.AddScoped<ILanguageRepository, LanguageRepository>();
            services.AddScoped<IResendRequestRepository, ResendRequestRepository>();
            // V2 Repositories
            services.AddScoped<IReportV2Repository, ReportV2Repository>();
            // The services from here to the end of the method are added in the same scoped way as
            // the earlier ones. Any implementation that needs the context gets the instance of its
            // scope.
            services.AddScoped<ISmsDeliveryReportV2Repository, SmsDeliveryReportV2Repository>();
            services.AddScoped<IEmailDeliveryReportV2Repository, EmailDeliveryReportV2Repository>();
            services.AddScoped<IJobTaskV2Repository, JobTaskV2Repository>();
            services.AddScoped<IJobTaskDetailV2Repository, JobTaskDetailV2Repository>();
            services.AddScoped<IJobTaskDetailItemRepository, JobTaskDetailItemRepository>();
            services.AddScoped<ITransferV2Repository, TransferV2Repository>();
            services.AddScoped<ITransactionV2Repository, TransactionV2Repository>();
            services.AddScoped<ICompanyV2Repository, CompanyV2Repository>();
            services.AddScoped<ITransactionRepository, TransactionRepository>();
            services.AddScoped<ITraderRegistrationRepository, TraderRegistrationRepository>();
            services.AddScoped<IMasterTypeRepository, MasterTypeRepository>();
            // ProductV2Repository also needs IMapper. That service is not added here, so resolving
            // this repository fails unless IMapper is registered elsewhere in the container.
            services.AddScoped<IProductV2Repository, ProductV2Repository>();
            services.AddScoped<ICompanyStorageProviderRepository, CompanyStorageProviderRepository>();
            services.AddScoped<IEmailDeliveryReportSummaryRepository, EmailDeliveryReportSummaryRepository>();
            services.AddScoped<IAddressV2Repository, AddressV2Repository>();
            services.AddScoped<ILineLiffAddressRepository, LineLiffAddressRepository>();
            services.AddScoped<ICompanyCertificateRepository, CompanyCertificateRepository>();
            services.AddScoped<ICertificateDetailRepository, CertificateDetailRepository>();
            services.AddScoped<IApiKeyRepository, ApiKeyRepository>();
            services.AddScoped<ICustomerRepository, CustomerRepository>();
            services.AddScoped<IJobTaskRequestsRepository, JobTaskRequestsRepository>();
            services.AddScoped<IJobTaskDetailRequestsRepository, JobTaskDetailRequestsRepository>();
            services.AddScoped<ICpaSettingRepository, CpaSettingRepository>();
            services.AddScoped<IRdProfileRepository, RdProfileRepository>();
            services.AddScoped<IJobTaskDetailHistoryRepository, JobTaskDetailHistoryRepository>();
            services.AddScoped<ITransactionCalculateHistoryRepository, TransactionCalculateHistoryRepository>();
            services.AddScoped<IEmailTemplateRepository, EmailTemplateRepository>();
            services.AddScoped<IEmailTemplateContentRepository, EmailTemplateContentRepository>();
            services.AddScoped<IEmailTemplateSettingRepository, EmailTemplateSettingRepository>();
            services.AddScoped<IPdfTemplateRepository, PdfTemplateRepository>();
            services.AddScoped<IPdfTemplateSettingRepository, PdfTemplateSettingRepository>();
            services.AddScoped<IVersionRepository, VersionRepository>();
            services.AddScoped<IRunningNumberSettingRepository, RunningNumberSettingRepository>();
            services.AddScoped<IWebHookActivityRepository, WebHookActivityRepository>();            
            // Because these are all scoped, resolving any of them from the root provider rather
            // than from a created scope will fail when scope validation is enabled.
            services.AddScoped<ISubscriptionV2Repository, SubscriptionV2Repository>();
        }
    }

}
