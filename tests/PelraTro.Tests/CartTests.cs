/*
 * Checks that cart entries belong to the project whose carts were last opened. Entries added,
 * changed and removed under one project survive a switch to another project and back, while the
 * other project starts with an empty cart. Each switch sets SessionInfo.CurrentProject and then
 * awaits OpenCartsFromProjectAsync for the same id.
 */
using System.Threading.Tasks;
using PelraTro.SelteVelCore.Api2;
using PelraTro.UiCartListWindow.CartListWindow;
using Ru.Seltevel.Data.V2;
using Session;
using Xunit;

namespace PelraTro.Tests
{
    public class CartTests
    {
        [Fact]
        public async Task CartEntriesAreAddedChangedRemovedAndKeptPerProject()
        {
            var sofas = new ProjectData(new ProjectDto { Id = 501, Name = "Диваны" });
            var fabrics = new ProjectData(new ProjectDto { Id = 502, Name = "Ткани" });

            SessionInfo.CurrentProject = sofas;
            await SessionInfoMobile.OpenCartsFromProjectAsync(sofas.Id);
            var first = SessionInfoMobile.AddCartEntry(new CartEntry { quantity = 1 });
            var second = SessionInfoMobile.AddCartEntry(new CartEntry { quantity = 2 });
            SessionInfoMobile.UpdateCartEntry(first, 2.346f);
            SessionInfoMobile.RemoveCartEntry(second);

            SessionInfo.CurrentProject = fabrics;
            await SessionInfoMobile.OpenCartsFromProjectAsync(fabrics.Id);
            Assert.Empty(SessionInfoMobile.CartEntriesDict);
            SessionInfoMobile.AddCartEntry(new CartEntry { quantity = 7 });

            SessionInfo.CurrentProject = sofas;
            await SessionInfoMobile.OpenCartsFromProjectAsync(sofas.Id);
            var kept = Assert.Single(SessionInfoMobile.CartEntriesDict);
            // The key must be the first entry's key, and the 2.346 written by UpdateCartEntry
            // reads back as 2.35, so the stored quantity ends up rounded to two decimals.
            Assert.Equal((first, 2.35f), (kept.Key, kept.Value.quantity));
        }
    }
}
