/*
 * Address lookups across provinces, districts, sub-districts and postal codes, each cancellable.
 * Lists come by keyword, except provinces, which take no keyword. Single rows come by code.
 * Provinces, districts and sub-districts, but not postal codes, also come as lists for a batch of
 * codes.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces.V2
{
    public interface IAddressV2Repository
    {
        Task<List<District>> GetAllDistrictAsync(string keyword, CancellationToken cancellationToken);
        Task<List<Province>> GetAllProvincesAsync(CancellationToken cancellationToken);
        Task<List<SubDistrict>> GetAllSubDistrictAsync(string keyword, CancellationToken cancellationToken);
        /// <summary>
        /// Postal codes are returned as Post rows.
        /// </summary>
        Task<List<Post>> GetAllZipCodesAsync(string keyword, CancellationToken cancellationToken);
        Task<District> GetDistrictByCodeAsync(string code, CancellationToken cancellationToken);
        Task<Province> GetProvinceByCodeAsync(string code, CancellationToken cancellationToken);
        Task<SubDistrict> GetSubDistrictByCodeAsync(string code, CancellationToken cancellationToken);
        Task<Post> GetZipCodeByCodeAsync(string code, CancellationToken cancellationToken);
        Task<List<District>> GetDistrictsListByCodeAsync(List<string> codes, CancellationToken cancellationToken);
        Task<List<Province>> GetProvincesListByCodeAsync(List<string> codes, CancellationToken cancellationToken);
        Task<List<SubDistrict>> GetSubDistrictsListByCodeAsync(List<string> codes, CancellationToken cancellationToken);
    }
}
