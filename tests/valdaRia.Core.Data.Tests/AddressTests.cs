/*
 * Checks the address repositories against a fresh TestDb per test, disposed by using, so no test
 * sees another's rows. Seeded builds two chains of codes, province to district to sub-district to
 * postcode, for the V1 and V2 lookups; the last two tests check the LineLiffAddress rules on
 * primary address, owner and guest merge.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests;

public class AddressTests
{
    /// <summary>
    /// Chains 10 → 1001 → 100101 → 10200 and 50 → 5001 → 500101 → 50200, each child holding its
    /// parent's code; the counts asserted below rely on one child per parent.
    /// </summary>
    private static TestDb Seeded()
    {
        var db = new TestDb();
        db.Seed(new Province { ProvinceCode = "10", ProvinceName = "Bangkok" }, new Province { ProvinceCode = "50", ProvinceName = "Chiang Mai" });
        db.Seed(new District { DistrictCode = "1001", ProvinceCode = "10", DistrictName = "Phra Nakhon" }, new District { DistrictCode = "5001", ProvinceCode = "50", DistrictName = "Mueang" });
        db.Seed(new SubDistrict { SubDistrictCode = "100101", DistrictCode = "1001", SubDistrictName = "Wang", SubDistrictNameEn = "Palace" }, new SubDistrict { SubDistrictCode = "500101", DistrictCode = "5001", SubDistrictName = "Si Phum" });
        db.Seed(new Post { PostCode = "10200", SubDistrictCode = "100101" }, new Post { PostCode = "50200", SubDistrictCode = "500101" });
        return db;
    }

    [Fact]
    public async Task V1Lookups()
    {
        using var db = Seeded();
        var provinces = db.Get<IProvinceRepository>();
        var districts = db.Get<IDistrictRepository>();
        var subDistricts = db.Get<ISubDistrictRepository>();

        Assert.Equal(2, (await provinces.GetProvinces()).Count);
        Assert.NotNull(await provinces.GetProvinceByCode("10"));
        Assert.Equal("50", (await provinces.GetProvinceByName("Chiang Mai")).ProvinceCode);
        Assert.Equal("1001", Assert.Single(await districts.GetDistricts("10")).DistrictCode);
        Assert.NotNull(await districts.GetDistrictByCode("10", "1001"));
        Assert.Equal("5001", (await districts.GetDistrictByName("50", "Mueang")).DistrictCode);
        Assert.Single(await subDistricts.GetSubDistricts("1001"));
        Assert.NotNull(await subDistricts.GetSubDistrictByCode("1001", "100101"));
        Assert.Equal("500101", (await subDistricts.GetSubDistrictByName("5001", "Si Phum")).SubDistrictCode);
        Assert.Equal("10200", Assert.Single(await db.Get<IPostRepository>().GetPosts("100101")).PostCode);
    }

    /// <summary>
    /// A null keyword returns every row, two of each; keyword 10 narrows districts and
    /// sub-districts to one each while zip codes stay at two.
    /// </summary>
    [Theory]
    [InlineData(null, 2, 2, 2)]
    [InlineData("10", 1, 1, 2)]
    public async Task AddressV2KeywordFilters(string? keyword, int districts, int subDistricts, int zipCodes)
    {
        using var db = Seeded();
        var repo = db.Get<IAddressV2Repository>();

        Assert.Equal(districts, (await repo.GetAllDistrictAsync(keyword, default)).Count);
        Assert.Equal(subDistricts, (await repo.GetAllSubDistrictAsync(keyword, default)).Count);
        Assert.Equal(zipCodes, (await repo.GetAllZipCodesAsync(keyword, default)).Count);
    }

    [Fact]
    public async Task V2LookupsAndPostCodeChain()
    {
        using var db = Seeded();
        var repo = db.Get<IAddressV2Repository>();

        Assert.Equal(2, (await repo.GetAllProvincesAsync(default)).Count);
        Assert.NotNull(await repo.GetProvinceByCodeAsync("10", default));
        Assert.NotNull(await repo.GetDistrictByCodeAsync("5001", default));
        Assert.NotNull(await repo.GetSubDistrictByCodeAsync("100101", default));
        // Postcode 50200 leads to sub-district 500101, then district 5001, then province 50,
        // Chiang Mai, so the call must load the whole navigation chain.
        Assert.Equal("Chiang Mai", (await repo.GetZipCodeByCodeAsync("50200", default)).SubDistrictCodeNavigation.DistrictCodeNavigation.ProvinceCodeNavigation.ProvinceName);
        // Code 99 is not seeded, and unknown codes are left out of the result rather than raising
        // an error.
        Assert.Single(await repo.GetProvincesListByCodeAsync(["50", "99"], default));
        Assert.Equal(2, (await repo.GetDistrictsListByCodeAsync(["1001", "5001"], default)).Count);
        Assert.Single(await repo.GetSubDistrictsListByCodeAsync(["100101"], default));
    }

    private static LineLiffAddress Address(string user, bool primary = true, Guid? guest = null) => new() { LineUserId = user, IsPrimaryAddress = primary, GuId = guest };

    [Fact]
    public async Task LineLiffAddressesKeepOneDefault()
    {
        using var db = new TestDb();
        var repo = db.Get<ILineLiffAddressRepository>();
        // A second primary address for U1 demotes the first, so the flags read false, then true.
        var first = (await repo.AddAddressAsync(Address("U1"))).Address;
        await repo.AddAddressAsync(Address("U1"));
        Assert.Equal([false, true], (await repo.GetAddressByLineUserIdAsync("U1")).Select(a => a.IsPrimaryAddress));

        var change = Address("U1");
        (change.AddressId, change.RecipientName) = (first.AddressId, "new");
        Assert.True(await repo.UpdateAddressAsync(change));
        // Drops tracked entities so the next read builds them from the stored rows, not from the
        // instances the update touched.
        db.Context.ChangeTracker.Clear();
        // The second address has no recipient name, hence the bare colon; making the first primary
        // again demoted the second.
        Assert.Equal(["new:True", ":False"], (await repo.GetAddressByLineUserIdAsync("U1")).Select(a => a.RecipientName + ":" + a.IsPrimaryAddress));
        change.LineUserId = "U2";
        // The address belongs to U1, so an update made as U2 is refused.
        Assert.False(await repo.UpdateAddressAsync(change));
        // An address whose AddressId already exists is not added, and the response reports
        // NotImplemented.
        Assert.Equal(HttpStatusCode.NotImplemented, (await repo.AddAddressAsync(new() { AddressId = first.AddressId })).StatusCode);
    }

    [Fact]
    public async Task LineLiffReadDeleteAndGuests()
    {
        using var db = new TestDb();
        var guest = Guid.NewGuid();
        // The asserts below take U1's row as AddressId 1 and the guest's row, with no user, as
        // AddressId 2.
        db.Seed(Address("U1"), Address(null, false, guest));
        var repo = db.Get<ILineLiffAddressRepository>();

        // A blank user id finds nothing, while the guest's GUID as text finds the guest's address.
        Assert.Empty(await repo.GetAddressByLineUserIdAsync(" "));
        Assert.Single(await repo.GetAddressByLineUserIdAsync(guest.ToString()));
        Assert.NotNull(await repo.GetAddressByAddressIdAsync("U1", 1));
        Assert.Null(await repo.GetAddressByAddressIdAsync("U1", 0));
        // Deletion checks the owner: U2 can't delete U1's address 1.
        Assert.False(await repo.DeleteAddressByKeyAsync("U2", 1));
        Assert.True(await repo.DeleteAddressByKeyAsync("U1", 1));
        // Moves the guest's address to U1; with address 1 deleted, U1 is left with only address 2.
        Assert.True(await repo.UpdateLineUserIdByGuestGuIdAsync("U1", guest));
        Assert.Equal(2, Assert.Single(await repo.GetAddressByLineUserIdAsync("U1")).AddressId);
    }
}
