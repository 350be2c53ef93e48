/*
 * Plain data holders for the description window: image name keys, customer order details and a
 * name/value pair.
 */
using PelraTro.SelteVelCore.Api2;
using PelraTro.UiCartListWindow.CartListWindow;
using PelraTro.SelteVelCore.UI;
using Session;
using UnityEngine;
using Common;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.API.Data;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using UniRx.Async;

namespace Windows.DescriptionWindow
{
    public class ImagesNames
    {
        /// <summary>
        /// Static, assignable name strings for images.
        /// </summary>
        public static string IosImage = "ios";

        public static string AndroidImage = "android";

        public static string LogoImage = "logo";

        public static string OrderLogoExportImage = "orderimage";
    }

    public class CustomerOrderInfo
    {
        public string fullName;
        public string email;
        public string telephone;
        public string comment;
        /// <summary>
        /// Project email addresses kept with the order, alongside the customer's own contact
        /// fields.
        /// </summary>
        public string[] project_emails;
    }

    public class NameValuePair
    {
        public string name;
        public string value;
    }
}
