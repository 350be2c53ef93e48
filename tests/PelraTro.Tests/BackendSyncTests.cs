/*
 * Integration tests that run the client's login, catalogue sync, mobile project loading, batched
 * product fetch and model download against the shared backend process. Most tests log in through
 * SessionInfo, which keeps the token that later client calls use. They then run the client's
 * loaders and check DataContainer, files saved on disk and sometimes the server itself, through a
 * separately logged-in HttpClient. Session, containers, projects and the API monitor are static
 * and shared across tests. For that reason several tests clear them first, and the monitor swap is
 * undone in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using FileExtension.SelteVelCore.ApiNew;
using Loading;
using PelraTro.ApiMonitor;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.API.Data;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.UiWindows.AuthorizationWindow;
using Session;
using Xunit;

namespace PelraTro.Tests
{
    [Collection("backend")]
    public class BackendSyncTests
    {
        private readonly BackendFixture _backend;

        public BackendSyncTests(BackendFixture backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// Logs in through the client's own SessionInfo path, which keeps the token and permissions
        /// that the client requests that follow rely on.
        /// </summary>
        private static async Task LogIn(string login, string password)
        {
            await SessionInfo.FitUserDataExceptionAsync(new LoginPasswordData(login, password));
        }

        [Fact]
        public async Task LogInKeepsAndSavesTokenAndPermissions()
        {
            await LogIn("manager", "manager-password");

            // LoadFromDisk reads back what the login saved. The login and token must match the
            // live session, so this also checks that logging in persists the session.
            Assert.StartsWith("t-", SessionInfo.UserData.Token);
            Assert.True(SessionInfo.UserData.PermissionsList.CheckPermission("products:admin"));
            var saved = UserDataSaveLoadTools.LoadFromDisk();
            Assert.Equal(("manager", SessionInfo.UserData.Token), (saved.Login, saved.Token));
            Assert.True(saved.PermissionsList.CheckPermission("client:list_all_projects"));
        }

        [Fact]
        public async Task WrongPasswordAndUnknownTokenRaiseTheClientsExceptions()
        {
            // ThrowsAnyAsync accepts any ClientException subtype, so the test does not fix which
            // one a wrong password produces.
            await Assert.ThrowsAnyAsync<ClientException>(() => LogIn("manager", "wrong"));

            await LogIn("FabricAnonymous", "FabricAnonymous");
            // A token the server never issued must make the next authenticated request throw
            // TokenNotFoundException, and the server's text must show up in exceptionMessage.
            SessionInfo.UserData.Token = "t-unknown";
            var exception = await Assert.ThrowsAsync<TokenNotFoundException>(() => RequestUtils.RequestAllCurrentUserDataExceptionAsync().AsTask());
            Assert.Contains("Token not found", exception.exceptionMessage);

            // A manufacturer is seeded locally before a sync that is expected to throw with the
            // bad token. The assertion after it checks that the failed sync left this existing
            // entry as it was.
            DataContainer.Manufacturers.SetEntries(new[] { new ManufacturerEntry { id = "Фабрика", name = "Фабрика" } });
            await Assert.ThrowsAnyAsync<Exception>(() => DownloadInfoFromServer.UpdateDataFromServerErrorExceptionAsync().AsTask());
            Assert.Equal("Фабрика", DataContainer.Manufacturers["Фабрика"].name);

            // The v1 sender reports the same failure through HasError instead of throwing.
            Assert.True((await NetworkSenderV1.SendAsync(ClientApi.Get.history_updates)).HasError);
        }

        [Fact]
        public async Task CatalogueSyncFillsTheContainersAndASecondSyncFetchesOnlyTheChange()
        {
            await LogIn("FabricAnonymous", "FabricAnonymous");
            // Removing the last-update file and emptying the containers means the first sync
            // starts with no record of an earlier update.
            File.Delete(Paths.lastUpdateDataDataFullPath);
            DataContainer.ClearAll();

            await DownloadInfoFromServer.UpdateDataFromServerErrorExceptionAsync();

            // The test expects the backend's catalogue to hold sofas 101 and 111, fabrics 301 to
            // 304, and collections 201 and 202 with two of those fabrics each. Sofa 101's first
            // variant must be priced 45000.
            Assert.Equal(new[] { "Берлин", "Оскар" }, new[] { "101", "111" }.Select(id => DataContainer.Sofas[id].name).OrderBy(n => n));
            Assert.Equal(45000f, DataContainer.Sofas["101"].VariantCollection.First().price);
            Assert.All(new[] { "301", "302", "303", "304" }, id => Assert.True(DataContainer.Fabrics[id].IsShowByTextures));
            Assert.Equal(new[] { "301", "302" }, DataContainer.Collections["201"].fabricProductId);
            Assert.Equal(new[] { "303", "304" }, DataContainer.Collections["202"].fabricProductId);
            // Besides filling the containers, the sync must write each container's JSON file under
            // PathToConfigs and the last-update file, and the intro gif data must load afterwards.
            Assert.All(new[] { "sofas.json", "fabrics.json", "collections.json", "manufacturer.json", "roles.json", "projects.json" },
                file => Assert.True(File.Exists(Path.Combine(DataContainer.PathToConfigs(), file)), file));
            Assert.True(File.Exists(Paths.lastUpdateDataDataFullPath));
            Assert.NotNull(await DataContainer.GifAnimationDataContainer.LoadData("intro"));

            // Renames fabric 302 directly on the server, then records every complete URL the
            // client reports to its API monitor during a second sync.
            await ChangeProductOnServer(302, "Velvet Crimson");
            var requested = new List<string>();
            var monitor = ApiMonitorConnector.apiMonitor;
            // The monitor is a static slot, so the previous one is put back in finally even if the
            // sync throws.
            ApiMonitorConnector.apiMonitor = new Recorder(requested);
            try
            {
                await DownloadInfoFromServer.UpdateDataFromServerErrorExceptionAsync();
            }
            finally
            {
                ApiMonitorConnector.apiMonitor = monitor;
            }

            Assert.Equal("Velvet Crimson", DataContainer.Fabrics["302"].name);
            // Exactly one product-list request with ids may go out. For a URL ending in "&id=302",
            // Split('&').Last() gives "id=302", so the second sync must ask for only the renamed
            // product.
            var productRequests = requested.Where(url => url.Contains("/products/list") && url.Contains("id=")).ToList();
            Assert.Equal("id=302", Assert.Single(productRequests).Split('&').Last());
        }

        [Fact]
        public async Task MobileSyncLoadsCitiesShortProjectsAndOneProjectsProductsAndDropsDeletedOnes()
        {
            // Works as the manager over raw HTTP, not through SessionInfo. It creates a temporary
            // product with category 2 and adds it to project 2, so loading that project must bring
            // it in with the seeded fabrics.
            using var http = await ManagerClient();
            var created = await http.PostAsync(TestEnvironment.BackendUrl + "/api/v2/products/create",
                new StringContent("{\"categoryId\":2,\"name\":\"Velvet Temporary\"}", Encoding.UTF8, "application/json"));
            // The new id is parsed from the create response and kept as a string, because the
            // DataContainer lookups below use string keys.
            var temporary = Ru.Seltevel.Data.V2.ProductIdDto.Parser.ParseJson(await created.Content.ReadAsStringAsync()).ProductId.ToString();
            (await http.PostAsync($"{TestEnvironment.BackendUrl}/api/v2/projects/2/products/add/{temporary}",
                new StringContent("{}", Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            // Empties the containers and the project list, so every entry checked below must come
            // from the loaders that follow.
            DataContainer.ClearAll();
            SessionInfo.ProjectsCollection.RemoveAll(false);

            // The test expects false from DownloadDataFromServer. Afterwards city 2 must be
            // "Казань", and exactly projects 1 and 2 must be loaded.
            Assert.False(await LoadCityAndShortProjects.DownloadDataFromServer());
            Assert.Equal("Казань", DataContainer.CityContainer.DictCityById[2].Name);
            Assert.Equal(new[] { 1, 2 }, SessionInfo.ProjectsCollection.GetProjects().Select(p => p.Id).OrderBy(id => id));

            await LoadingProducts.LoadingAllProductByProjectAsync(2);

            Assert.All(new[] { "301", "302", "303", "304", temporary }, id => Assert.True(DataContainer.Fabrics.ContainsKey(id)));
            Assert.Equal(new[] { "301", "302" }, DataContainer.Collections["201"].fabricProductId);
            Assert.Equal(new[] { "303", "304" }, DataContainer.Collections["202"].fabricProductId);

            (await http.DeleteAsync($"{TestEnvironment.BackendUrl}/api/v2/products/{temporary}")).EnsureSuccessStatusCode();
            // After the temporary product is deleted on the server, a second load of project 2
            // must remove it from the local fabrics, not merely add what is new.
            await LoadingProducts.LoadingAllProductByProjectAsync(2);

            Assert.False(DataContainer.Fabrics.ContainsKey(temporary));
        }

        [Fact]
        public async Task ProductsAreFetchedInBatchesPastIdsTheServerLacks()
        {
            await LogIn("FabricAnonymous", "FabricAnonymous");
            // The list is 301, then the 499 ids 100000 to 100498 that the test expects the server
            // to lack, then 302: 501 ids in all. Only 301 and 302 may come back, so the fetch must
            // skip the missing ids and still reach 302 at the end.
            var ids = new[] { 301 }.Concat(Enumerable.Range(100000, 499)).Concat(new[] { 302 }).ToList();

            var products = await RequestUtils.RequestProductsByIsd(ids);

            Assert.Equal(new[] { 301, 302 }, products.Keys.OrderBy(id => id));
        }

        [Fact]
        public async Task SofaModelThatFailedToDownloadLoadsOnTheNextTry()
        {
            // Calls Scene.ModelStorage before the downloads. The first attempt uses
            // models/missing.obj and must leave BundleObject null.
            Scene.ModelStorage();
            var sofa = new SofaEntry { productId = 991, name = "Тест", bundleName = "retry.obj", bundleDownloadUrl = "models/missing.obj" };

            await Scene.OnMainThread(async () => await sofa.LoadObject(null));
            Assert.True(sofa.BundleObject == null);

            // Only the download URL changes between the two attempts on the same entry, so a
            // failed load must not keep the entry from loading on the next try.
            sofa.bundleDownloadUrl = "models/oskar.obj";
            await Scene.OnMainThread(async () => await sofa.LoadObject(null));
            Assert.True(sofa.BundleObject != null);
        }

        /// <summary>
        /// Logs in as manager over raw HTTP, separate from SessionInfo, and returns a client that
        /// carries that bearer token; callers dispose it with using.
        /// </summary>
        private static async Task<HttpClient> ManagerClient()
        {
            var http = new HttpClient();
            var login = await http.PostAsync(TestEnvironment.BackendUrl + "/api/v2/auth/login",
                new StringContent("{\"login\":\"manager\",\"password\":\"manager-password\"}", Encoding.UTF8, "application/json"));
            var token = Ru.Seltevel.Data.V2.LoginResponse.Parser.ParseJson(await login.Content.ReadAsStringAsync()).Token;
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            return http;
        }

        /// <summary>
        /// Fetches the product, renames it, and PUTs the whole product back as protobuf JSON.
        /// Single throws unless exactly one product has that id, and EnsureSuccessStatusCode turns
        /// a rejected update into an exception.
        /// </summary>
        private static async Task ChangeProductOnServer(int productId, string name)
        {
            using var http = await ManagerClient();
            var list = Ru.Seltevel.Data.V2.ProductGetAllResponse.Parser.ParseJson(
                await http.GetStringAsync($"{TestEnvironment.BackendUrl}/api/v2/products/list?id={productId}"));
            var product = list.Values.Single();
            product.Name = name;
            var update = await http.PutAsync(TestEnvironment.BackendUrl + "/api/v2/products/update",
                new StringContent(Google.Protobuf.JsonFormatter.Default.Format(product), Encoding.UTF8, "application/json"));
            update.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Stands in for the client's API monitor and collects each complete request URL into a
        /// list that the test reads afterwards.
        /// </summary>
        private sealed class Recorder : IApiMonitor
        {
            private readonly List<string> _requested;

            public Recorder(List<string> requested)
            {
                _requested = requested;
            }

            public void UpdateApiQueryContext(ApiMonitorContext context)
            {
                // Appends under a lock on the list, so reports arriving at the same time cannot
                // interleave their adds.
                lock (_requested)
                {
                    _requested.Add(context.UrlComplete);
                }
            }
        }
    }
}
