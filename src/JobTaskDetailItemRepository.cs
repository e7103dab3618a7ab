/*
 * Reads the detail items of one document, identified by the eTaxNo, documentNo and companyCode
 * keys, and returns them as DTOs. Missing keys are rejected first. Then one EF Core query filters
 * on all three keys, sorts by Sequence, and has AutoMapper project each row inside the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository;

public class JobTaskDetailItemRepository : Repository<JobTaskDetailItem>, IJobTaskDetailItemRepository
{
    private readonly ValdaRiaDbContext context;
    private readonly IMapper mapper;

    public JobTaskDetailItemRepository(ValdaRiaDbContext context, IMapper mapper) : base(context)
    {
        this.context = context;
        this.mapper = mapper;
    }

    public async Task<List<JobTaskDetailItemDto>> GetJobTaskDetailItemsAsync(
        string eTaxNo,
        string documentNo,
        string companyCode)
    {
        // A null or empty key throws before any database call is made.
        if(string.IsNullOrEmpty(eTaxNo)) { throw new ArgumentException("Invalid eTaxNo."); }
        if(string.IsNullOrEmpty(documentNo)) { throw new ArgumentException("Invalid documentNo.");}
        if(string.IsNullOrEmpty(companyCode)) { throw new ArgumentException("Invalid companyCode."); }

        // ProjectTo turns the mapping into the query's select, so entities are not loaded and
        // mapped afterwards. If no rows match, the result is an empty list.
        return await context.JobTaskDetailItems
            .Where(j => j.ETaxNo == eTaxNo
                        && j.DocumentNo == documentNo
                        && j.CompanyCode == companyCode
            )
            .OrderBy(j => j.Sequence)
            .ProjectTo<JobTaskDetailItemDto>(mapper.ConfigurationProvider)
            .ToListAsync();
    }
}
