/*
 * Builds a TestDb and collects each distinct valdaRia interface among its service registrations.
 * It expects 67 of them and resolves each one from the provider, so the test fails when any
 * registration cannot be built.
 */
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace valdaRia.Core.Data.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void EveryRegisteredInterfaceResolvesFromAScope()
        {
            using var db = new TestDb();
            // Distinct counts an interface registered more than once a single time.
            var registered = db.Services.Where(d => d.ServiceType.IsInterface && d.ServiceType.Namespace.StartsWith("valdaRia")).Select(d => d.ServiceType).Distinct().ToList();

            Assert.Equal(67, registered.Count);
            foreach (var type in registered)
                Assert.NotNull(db.Get<IServiceProvider>().GetRequiredService(type));
        }
    }
}
