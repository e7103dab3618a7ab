/*
 * Keeps subscription rows and their detail rows in step with incoming data keyed by RefClientId,
 * and reads them back. UpdateSubscription works inside an execution strategy and a transaction. It
 * checks that RefClientId parses as an integer and resolves the company through the company
 * repository. It then either hands off to InsertSubscription, which saves on the same context and
 * so inside the open transaction, or overwrites the stored row and reconciles one detail row
 * before saving. GetSubscription and GetItemCodeByPlanCode are no-tracking lookups that log their
 * outcome and wrap failures in a new exception naming the key.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;


namespace valdaRia.Core.Data.Repository;

public class SubscriptionV2Repository : Repository<Subscription>, ISubscriptionV2Repository
{
    private readonly ICompanyRepository companyRepository;
    private readonly ILogger<SubscriptionV2Repository> logger;

    public SubscriptionV2Repository(ValdaRiaDbContext context,
        ICompanyRepository companyRepository,
        ILogger<SubscriptionV2Repository> logger)
        : base(context)
    {
        this.companyRepository = companyRepository;
        this.logger = logger;
    }

    /// <summary>
    /// Upserts a subscription by RefClientId inside one transaction. Returns false when RefClientId
    /// is not an integer or no company matches it. Any exception rolls back and is rethrown as it
    /// is, so a retrying execution strategy can tell a transient failure.
    /// </summary>
    public async Task<bool> UpdateSubscription(Subscription subscription)
    {
        logger.LogInformation("UpdateSubscription started for RefClientId: {RefClientId}", subscription.RefClientId);

        // The strategy may run the whole lambda again after a transient failure, so the
        // transaction is begun inside it and each attempt gets a fresh one.
        var strategy = Db.Database.CreateExecutionStrategy();

        return await strategy.ExecuteAsync(async () =>
        {
            await using var transaction = await Db.Database.BeginTransactionAsync();
            try
            {
                // RefClientId is stored as a string, but the company lookup needs an int: "42"
                // passes, "A42" returns false before anything is written.
                if (!int.TryParse(subscription.RefClientId, out var refClientId))
                {
                    logger.LogWarning("UpdateSubscription aborted: RefClientId is not a valid integer: {RefClientId}", subscription.RefClientId);
                    await transaction.RollbackAsync();
                    return false;
                }

                var company = await companyRepository.GetByRefClientId(refClientId);
                if (company == null)
                {
                    logger.LogWarning("UpdateSubscription aborted: Company not found for RefClientId: {RefClientId}", subscription.RefClientId);
                    await transaction.RollbackAsync();
                    return false;
                }

                var existing = await DbSet
                    .FirstOrDefaultAsync(s => s.RefClientId == subscription.RefClientId);

                if (existing == null)
                {
                    logger.LogInformation("Subscription not found, inserting new record for RefClientId: {RefClientId}", subscription.RefClientId);
                    // InsertSubscription calls SaveChangesAsync on this same context, so its write
                    // joins the open transaction and is only made durable by the commit below.
                    var inserted = await InsertSubscription(subscription, company.CompanyCode);
                    await transaction.CommitAsync();
                    return inserted;
                }

                // Plan, limit, status and both dates are copied unconditionally, so default or
                // null incoming values overwrite stored ones.
                existing.PlanCode = subscription.PlanCode;
                existing.LimitTransaction = subscription.LimitTransaction;
                existing.StatusId = subscription.StatusId;
                existing.StartDate = subscription.StartDate;
                existing.EndDate = subscription.EndDate;
                // SmsCoin is replaced only by a positive value; an incoming 0 or negative keeps
                // the stored amount.
                if (subscription.SmsCoin > 0) existing.SmsCoin = subscription.SmsCoin;
                existing.DateModified = ZonedDateTime.ZonedDateTimeHelper.Now;

                // Only the first incoming detail is used, and it is matched against the first
                // stored detail found for this subscription.
                var incomingDetail = subscription.SubscriptionDetails?.FirstOrDefault();

                var existingDetail = await Db.SubscriptionDetails
                    .FirstOrDefaultAsync(d => d.SubscriptionId == existing.SubscriptionId);

                if (incomingDetail != null)
                {
                    logger.LogInformation("UpdateSubscriptionDetails started for SubscriptionId: {SubscriptionId}", existing.SubscriptionId);
                    if (existingDetail != null)
                    {
                        existingDetail.CoinVolumeJson = incomingDetail.CoinVolumeJson;
                        existingDetail.DateModified = ZonedDateTime.ZonedDateTimeHelper.Now;
                        Db.SubscriptionDetails.Update(existingDetail);
                    }
                    else
                    {
                        await Db.SubscriptionDetails.AddAsync(new SubscriptionDetail
                        {
                            SubscriptionDetailId = Guid.NewGuid().ToString(),
                            SubscriptionId = existing.SubscriptionId,
                            CoinVolumeJson = incomingDetail.CoinVolumeJson,
                            DateCreated = ZonedDateTime.ZonedDateTimeHelper.Now
                        });
                    }
                }
                else if (existingDetail != null)
                {
                    // With no incoming detail, a stored detail is deleted, so the stored detail
                    // follows what the request carries.
                    Db.SubscriptionDetails.Remove(existingDetail);
                }

                Db.Update(existing);

                // True when SaveChangesAsync reports at least one affected row; false otherwise,
                // and the transaction is still committed.
                var result = await Db.SaveChangesAsync() > 0;

                await transaction.CommitAsync();
                logger.LogInformation("UpdateSubscription completed for RefClientId: {RefClientId}, success: {Result}", subscription.RefClientId, result);
                return result;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                logger.LogError(ex, "UpdateSubscription failed for RefClientId: {RefClientId}, transaction rolled back", subscription.RefClientId);
                throw;
            }
        });
    }

    /// <summary>
    /// Builds a new subscription with fresh GUID ids instead of reusing any ids on the input, under
    /// the caller's company code. It opens no transaction itself, so when called outside
    /// UpdateSubscription its save stands alone. Exceptions are logged and rethrown unchanged.
    /// </summary>
    public async Task<bool> InsertSubscription(Subscription subscription, string companyCode)
    {
        try
        {
            logger.LogInformation("InsertSubscription started for RefClientId: {RefClientId}, CompanyCode: {CompanyCode}", subscription.RefClientId, companyCode);
            var entity = new Subscription
            {
                SubscriptionId = Guid.NewGuid().ToString(),
                CompanyCode = companyCode,
                RefClientId = subscription.RefClientId,
                PlanCode = subscription.PlanCode,
                LimitTransaction = subscription.LimitTransaction,
                StatusId = subscription.StatusId,
                StartDate = subscription.StartDate,
                EndDate = subscription.EndDate,
                SmsCoin = subscription.SmsCoin > 0 ? subscription.SmsCoin : 2,
                DateCreated = ZonedDateTime.ZonedDateTimeHelper.Now,
                SubscriptionDetails = subscription.SubscriptionDetails?.Select(d => new SubscriptionDetail
                {
                    SubscriptionDetailId = Guid.NewGuid().ToString(),
                    CoinVolumeJson = d.CoinVolumeJson,
                    DateCreated = ZonedDateTime.ZonedDateTimeHelper.Now
                }).ToList()
            };

            Db.Add(entity);
            var result = await Db.SaveChangesAsync() > 0;
            logger.LogInformation("InsertSubscription completed for RefClientId: {RefClientId}, success: {Result}", subscription.RefClientId, result);
            return result;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "InsertSubscription failed for RefClientId: {RefClientId}", subscription.RefClientId);
            throw;
        }
    }

    /// <summary>
    /// Returns the first subscription for the RefClientId whose StatusId is 11001, with its details
    /// loaded. The result is untracked, so changes made to it are not saved by a later
    /// SaveChangesAsync.
    /// </summary>
    public async Task<Subscription?> GetSubscription(string refClientId)
    {
        try
        {
            var result = await DbSet
                .AsNoTracking()
                .Include(s => s.SubscriptionDetails)
                .FirstOrDefaultAsync(s => s.RefClientId == refClientId && s.StatusId == 11001);

            if (result == null)
            {
                logger.LogWarning("GetSubscription: Subscription not found for RefClientId: {RefClientId}", refClientId);
            }
            else
            {
                // Loop references are ignored so that any cycle in the loaded object graph is
                // skipped instead of making serialization throw inside a log call.
                logger.LogInformation("GetSubscription: Subscription found for RefClientId: {RefClientId}, SubscriptionDetails: {SubscriptionDetails}", refClientId, Newtonsoft.Json.JsonConvert.SerializeObject(result.SubscriptionDetails, new Newtonsoft.Json.JsonSerializerSettings()
                {
                    ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
                }));
            }

            return result;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "GetSubscription failed for RefClientId: {RefClientId}", refClientId);
            // Unlike the write methods, read failures are wrapped in a new Exception carrying the
            // key, with the original as the inner exception.
            throw new Exception($"GetSubscription failed for RefClientId: {refClientId}", ex);
        }
    }

    /// <summary>
    /// Returns the ItemCode of the first item whose plan code and type match and whose IsActive is
    /// 1, or null when none match.
    /// </summary>
    public async Task<string?> GetItemCodeByPlanCode(string planCode, int type)
    {
        try
        {
            logger.LogInformation("GetItemCodeByPlanCode started for PlanCode: {PlanCode}, Type: {Type}", planCode, type);
            var result = await Db.SubscriptionDetailItems
                .AsNoTracking()
                .FirstOrDefaultAsync(i => i.PlanCode == planCode && i.Type == type && i.IsActive == 1);

            if (result == null)
            {
                logger.LogWarning("GetItemCodeByPlanCode: Item not found for PlanCode: {PlanCode}, Type: {Type}", planCode, type);
                return null;
            }

            logger.LogInformation("GetItemCodeByPlanCode: ItemCode found: {ItemCode}", result.ItemCode);
            return result.ItemCode;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "GetItemCodeByPlanCode failed for PlanCode: {PlanCode}, Type: {Type}", planCode, type);
            throw new Exception($"GetItemCodeByPlanCode failed for PlanCode: {planCode}, Type: {type}", ex);
        }
    }
}
