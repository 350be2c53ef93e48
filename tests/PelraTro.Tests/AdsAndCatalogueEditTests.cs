/*
 * Integration tests for two catalogue edits made in the client, checked both on the backend and in
 * the local containers. The first test deletes a collection through the fabric window's private
 * delete method and expects the collection and its fabric gone everywhere. The second switches the
 * ads toggle on a model's button and expects the server's product attributes and the local sofa
 * entry to follow. ServerProduct reads the server directly with the session token, so the checks
 * do not depend on the client's own caches or loaders.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Api2;
using PelraTro.UiWindows.AuthorizationWindow;
using Ru.Seltevel.Data.V2;
using Session;
using UnityEngine.UI;
using Windows.DescriptionWindow.Fabric;
using Xunit;

namespace PelraTro.Tests
{
    [Collection("backend")]
    public class AdsAndCatalogueEditTests
    {
        public AdsAndCatalogueEditTests(BackendFixture backend)
        {
        }

        /// <summary>
        /// Queries the v2 list endpoint for one id with the current session's bearer token, so a
        /// login must have happened first. The result is null when the list is empty;
        /// SingleOrDefault throws if more than one product comes back.
        /// </summary>
        private static async Task<ProductDto> ServerProduct(int productId)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", SessionInfo.UserData.Token);
            var list = ProductGetAllResponse.Parser.ParseJson(await http.GetStringAsync($"{TestEnvironment.BackendUrl}/api/v2/products/list?id={productId}"));
            return list.Values.SingleOrDefault();
        }

        /// <summary>
        /// Calls Scene.ModelStorage, then logs in as manager, runs the full catalogue download and
        /// makes project 1 current, in that order, since the download needs the login's token.
        /// </summary>
        private static async Task SyncAsManager()
        {
            Scene.ModelStorage();
            await SessionInfo.FitUserDataExceptionAsync(new LoginPasswordData("manager", "manager-password"));
            await DownloadInfoFromServer.UpdateDataFromServerErrorExceptionAsync();
            SessionInfo.CurrentProject = SessionInfo.ProjectsCollection.GetProjectById(1);
        }

        /// <summary>
        /// Goes through the client's own v2 sender instead of a raw HttpClient. The reply is passed
        /// to CastThrowIfError before its data is read, and the method returns the ProductId from
        /// that data.
        /// </summary>
        private static async Task<int> CreateOnServer(ProductDto product)
        {
            var reply = await PelraTro.SelteVelCore.API.NetworkSenderV2.SendAsync(FileExtension.SelteVelCore.ApiNew.Api_v2.ClientApiV2.Post.create, product);
            reply.CastThrowIfError();
            return reply.data.ProductId;
        }

        [Fact]
        public async Task CollectionMadeHereIsDeletedWithItsFabricsOnTheServer()
        {
            await SessionInfo.FitUserDataExceptionAsync(new LoginPasswordData("manager", "manager-password"));
            // Both products are created on the server first, so they have real ids there. The
            // local entries are then added by hand under those ids, as if this client had made
            // them.
            var fabricId = await CreateOnServer(new ProductDto { CategoryId = 2, Name = "Own Fabric" });
            var collectionId = await CreateOnServer(new ProductDto { CategoryId = 1, Name = "Own Collection" });
            DataContainer.Fabrics[fabricId.ToString()] = new FabricEntry { productId = fabricId, name = "Own Fabric" };
            // The collection lists the fabric's id as a string, and the assertions below expect
            // that listed fabric to be deleted along with the collection.
            var collection = new CollectionEntry { productId = collectionId, name = "Own Collection", fabricProductId = new[] { fabricId.ToString() } };
            DataContainer.Collections[collection.id] = collection;
            // Each named serialized field is filled with a new object of the given type, and a
            // message window loader is wired onto the window's own game object.
            var window = Scene.Build<UIFabricWindow>(("_notFoundContainer", typeof(UnityEngine.GameObject)), ("_tilesContainer", typeof(UnityEngine.RectTransform)),
                ("_scrollView", typeof(UnityEngine.RectTransform)));
            Scene.Wire(window, "_messageWindow", Scene.MessageWindowLoader(window.gameObject));

            // DeleteFabricAsync is non-public, so it is found by reflection. Its UniTask result is
            // converted with AsTask, which lets Scene.OnMainThread and the test await it.
            await Scene.OnMainThread(() => ((UniRx.Async.UniTask)typeof(UIFabricWindow)
                .GetMethod("DeleteFabricAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { collection })).AsTask());

            Assert.Null(await ServerProduct(fabricId));
            Assert.Null(await ServerProduct(collectionId));
            Assert.False(DataContainer.Collections.ContainsKey(collection.id));
            Assert.False(DataContainer.Fabrics.ContainsKey(fabricId.ToString()));
        }

        [Fact]
        public async Task ModelIsShownInTheAdsOnTheServer()
        {
            await SyncAsManager();
            var button = Scene.Build<ButtonAddModelToAds>(("_isAdModelToggle", typeof(Toggle)));
            Scene.Wire(button, "_messageWindowSceneLoader", Scene.MessageWindowLoader(button.gameObject));
            // Product 101 must already sit in DataContainer.Sofas from SyncAsManager, because the
            // last assertion reads its showOnAds flag there. The toggle is switched on before the
            // press so that the press has something to send.
            button.SetIsAds(101);
            ((Toggle)Scene.Field(button, "_isAdModelToggle")).isOn = true;

            await Scene.OnMainThread(() =>
            {
                // OnPressButtonUpdate is not awaited, so the change may reach the server after
                // this block returns. The loop below polls for it.
                button.OnPressButtonUpdate();
                return Task.CompletedTask;
            });
            // Re-reads product 101 every 50 ms for up to 10 seconds until an attribute named
            // show_on_ads has "true" as its first value. On timeout the loop just stops, and the
            // assertion below fails with the last product read.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            ProductDto product;
            while ((product = await ServerProduct(101)).Attributes.All(a => a.Name != "show_on_ads" || a.Values[0].Value != "true")
                   && DateTime.UtcNow < deadline)
            {
                await Task.Delay(50);
            }

            Assert.Equal("true", product.Attributes.Single(a => a.Name == "show_on_ads").Values[0].Value);
            Assert.True(DataContainer.Sofas["101"].showOnAds);
        }
    }
}
