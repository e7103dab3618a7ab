using AutoMapper;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.OutBoundModel;
using valdaRia.Domain.Core.Events;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Data.Configuration
{
    /// <summary>
    /// The maps the repositories use. Register it with AddAutoMapper.
    /// </summary>
    public class ValdaRiaMappingProfile : Profile
    {
        public ValdaRiaMappingProfile()
        {
            CreateMap<Company, CompanyViewModel>()
                .ForMember(d => d.Code, o => o.MapFrom(s => s.CompanyCode))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.CompanyName));

            // The repository sets the audit columns and the state; the view model carries the rest.
            CreateMap<CreateUpdateCompanyViewModel, Company>(MemberList.Source);

            // The repository sets the flags, the state and the audit columns.
            CreateMap<ProductViewModel, Product>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.WorkingFlag, o => o.Ignore())
                .ForMember(d => d.IsActive, o => o.Ignore())
                .ForMember(d => d.DateCreated, o => o.Ignore())
                .ForMember(d => d.CreatedBy, o => o.Ignore())
                .ForMember(d => d.DateModified, o => o.Ignore())
                .ForMember(d => d.ModifiedBy, o => o.Ignore());

            CreateMap<StoredEvent, EventLog>()
                .ForMember(d => d.Id, o => o.Ignore());

            CreateMap<JobTaskDetailItem, JobTaskDetailItemDto>();
            CreateMap<JobTaskDetail, JobTaskDetailDto>();
        }
    }
}
