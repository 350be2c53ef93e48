using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.UiWindows.AuthorizationWindow;
using PelraTro.UiWindows.SendOrder;
using Ru.Seltevel.Data.V2;
using Session;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Windows.DescriptionWindow;
using Windows.DescriptionWindow.Description;
using Xunit;

namespace PelraTro.Tests
{
    [Collection("backend")]
    public class OrderTests
    {
        /// <summary>
        /// Kept for its outbox folder, where the backend writes sent mail.
        /// </summary>
        private readonly BackendFixture _backend;

        public OrderTests(BackendFixture backend)
        {
            _backend = backend;
        }

        /// <summary>The order maker as the description window holds it, with the order template that ships with the app.</summary>
        private static SofaHtmlOrderMaker OrderMaker()
        {
            Scene.ModelStorage();
            // Sofa 71 from the converter tests, carrying its own style "Лофт".
            var sofa = (SofaEntry)Converter.ToLegacyConverter.ConvertProductToEntry(ProductConverterTests.ServerSofa());
            DataContainer.Sofas[sofa.id] = sofa;
            // Fabric 12 and collection 30 match ids that the project below lists next to sofa 71.
            DataContainer.Fabrics["12"] = new FabricEntry { productId = 12, OfferId = "F-12", name = "Velvet Blue", type = FabricType.Велюр };
            DataContainer.Collections["30"] = new CollectionEntry { productId = 30, name = "Velvet", fabricProductId = new[] { "12" } };
            var project = new ProjectDto { Id = 77, Name = "Диваны", Products = { new ProductIdDto { ProductId = 71 }, new ProductIdDto { ProductId = 30 }, new ProductIdDto { ProductId = 12 } } };
            // The project's contact email becomes the second recipient of a sent order.
            project.Attributes["contacts"] = "[{\"phone_number\":\"+7 495 000-00-00\",\"info\":\"Салон\",\"email\":\"orders@seltevel.example\"}]";
            SessionInfo.ProjectsCollection.AddProject(project);
            SessionInfo.CurrentProject = SessionInfo.ProjectsCollection.GetProjectById(77);

            var maker = Scene.Build<SofaHtmlOrderMaker>(("_configuratorTab", typeof(ConfiguratorTab)), ("_htmlExportComponent", typeof(HtmlExportComponent)));
            Scene.Wire(Scene.Field(maker, "_configuratorTab"), "rootContent", new GameObject("Options").transform);
            var html = (HtmlExportComponent)Scene.Field(maker, "_htmlExportComponent");
            // Uses the real template from the repository's Resources folder.
            Scene.Wire(html, "_templateText", new TextAsset(File.ReadAllText(Path.Combine(TestEnvironment.RepoRoot, "Resources", "order_template.html"))));
            // One table row per exported attribute. The placeholders take the printed name and the
            // value.
            Scene.Wire(html, "modelTableInsert", "<tr><td>/*table_model_name*/</td><td>/*table_model_value*/</td></tr>");
            // Prints the sofa's furniture_style under the label "Стиль".
            Scene.Wire(maker, "_attributeModel", new[] { new SofaAttributeExport { exportDataFrom = ExportDataFrom.SofaAttribute, attributeName = "furniture_style", printAttributeName = "Стиль" } });
            maker._logoImage = new Texture2D(4, 4);
            maker.SofaScreenCupTexture = new Texture2D(8, 4);
            maker.ProjectTexture = new Texture2D(4, 4);
            maker.CurrentSofa = sofa;
            maker.FullPrice = 51000;
            return maker;
        }

        private static CustomerOrderInfo Customer(string email) =>
            new CustomerOrderInfo { fullName = "Анна Петрова", email = email, telephone = "+7 900 123-45-67", comment = "Доставка в субботу" };

        [Fact]
        public void OrderIsSavedAsHtmlWithItsNumberCustomerSofaFabricsAndPrice()
        {
            var maker = OrderMaker();
            maker.CustomerOrderInfo = Customer("anna@example.com");

            var html = File.ReadAllText(maker.SaveFileToConfigFolder());

            // The order number starts with the project id, 77.
            Assert.Matches(@"Заказ № 77-\d{4}-\d{4}-67", html);
            Assert.Contains("Анна Петрова", html);
            // The sofa's own style "Лофт" is printed, not the base sofa's "Классика".
            Assert.Contains("<td>Стиль</td><td><span>Лофт</span><br/></td>", html);
            Assert.Contains("<strong>Velvet Blue</strong> Велюр", html);
            Assert.Contains("51000", html);
            Assert.Contains("src=\"image_sofa.jpg\"", html);
            // The image that the HTML references is written to lastExportOrder in the save folder.
            Assert.True(File.Exists(Path.Combine(DataContainer.PathToSaveFolder(), "lastExportOrder", "image_sofa.jpg")));
        }

        [Fact]
        public async Task OrderIsSentByEmailWithItsImagesAndAnEmptyEmailIsRefused()
        {
            await SessionInfo.FitUserDataExceptionAsync(new LoginPasswordData("manager", "manager-password"));
            var sender = Scene.Build<SendOrderToEmail>(("_canvasGroup", typeof(CanvasGroup)));
            var customer = Scene.Build<WindowCustomerInfo>(("_fullName", typeof(TMP_InputField)), ("_email", typeof(TMP_InputField)),
                ("_telephone", typeof(TMP_InputField)), ("_comment", typeof(TMP_InputField)), ("_buttonSend", typeof(Button)));
            Scene.Wire(sender, "_windowCustomerInfo", customer);
            var messageWindowLoader = Scene.MessageWindowLoader(sender.gameObject);
            Scene.Wire(sender, "_messageWindowScene", messageWindowLoader);
            sender.SetOrderComponent(OrderMaker());

            // An empty email keeps the send button disabled.
            sender.SetUserInfo(Customer(""));
            Assert.False(((Button)Scene.Field(customer, "_buttonSend")).interactable);

            sender.SetUserInfo(Customer("anna@example.com"));
            Assert.True(((Button)Scene.Field(customer, "_buttonSend")).interactable);
            sender.StartSend(false);
            customer.OnPressSendOrder();

            var deadline = DateTime.UtcNow.AddSeconds(10);
            // Waits up to 10 s for the backend to create its outbox folder.
            while (!Directory.Exists(_backend.Outbox) && DateTime.UtcNow < deadline)
            {
                await Task.Delay(20);
            }

            // Exactly one mail folder, so one send produced one message.
            var folder = Assert.Single(Directory.GetDirectories(_backend.Outbox));
            // A short pause so the message files are fully written before they are read.
            await Task.Delay(200);
            var message = EmailDto.Parser.ParseJson(File.ReadAllText(Path.Combine(folder, "message.json")));
            // The customer comes first, then the project contact.
            Assert.Equal(new[] { "anna@example.com", "orders@seltevel.example" }, message.To);
            Assert.Contains("Анна Петрова", message.Body);
            Assert.Equal(new[] { "image_project", "image_sofa", "image_seltevel" }, message.Attachments.Select(a => a.Name));
            // Each attachment file must decode as an image.
            Assert.All(message.Attachments, a => Assert.True(new Texture2D(1, 1).LoadImage(File.ReadAllBytes(Path.Combine(folder, a.Name)))));

            // The reply's window closes by its own "Ok" button, a copy of the window's button prefab.
            PelraTro.UiWindows.MessageWindow.MessageWindowScene window = null;
            Assert.True(FrameLoop.Run(() => (window = (PelraTro.UiWindows.MessageWindow.MessageWindowScene)Scene.Field(messageWindowLoader, "_loadedScene")) != null
                && ((TextMeshProUGUI)Scene.Field(window, "messageText")).text == "Заказ успешно отправлен.", TimeSpan.FromSeconds(10)));
            // The reply window holds a single button, its Ok.
            var ok = Assert.Single((System.Collections.Generic.List<PelraTro.UiWindows.MessageWindow.ButtonContextComponent>)Scene.Field(window, "_buttons"));
            await Scene.OnMainThread(() =>
            {
                ((Button)Scene.Field(ok, "button")).onClick.Invoke();
                return Task.CompletedTask;
            });
            // Pressing Ok hides the window.
            Assert.False(window.gameObject.activeSelf);
            // After the reply, the sender's canvas group becomes interactable again.
            Assert.True(FrameLoop.Run(() => ((CanvasGroup)Scene.Field(sender, "_canvasGroup")).interactable, TimeSpan.FromSeconds(10)));
        }
    }
}
