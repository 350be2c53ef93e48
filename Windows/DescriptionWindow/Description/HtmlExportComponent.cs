using System.Collections.Generic;
using System.Net;
using System.Text;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;

namespace Windows.DescriptionWindow.Description
{
    public class HtmlExportComponent : MonoBehaviour
    {
        [SerializeField]
        private TextAsset _templateText;

        [Multiline]
        [Header("Optional")]
        [SerializeField]
        private string modelTableInsert;

        public string MakeHtml(HtmlTagData data)
        {
            // The template is read fresh on each call, so successive exports do not affect each
            // other.
            string result = _templateText.text;
            
            // Values are HTML-encoded, so characters such as < and & appear as text instead of
            // markup.
            ReplaceTag(ref result, "date", WebUtility.HtmlEncode(data.date));
            // The request_number marker is filled from order_number.
            ReplaceTag(ref result, "request_number", WebUtility.HtmlEncode(data.order_number));
            ReplaceTag(ref result, "telephone_project", WebUtility.HtmlEncode(data.telephone_project));
            ReplaceTag(ref result, "full_name_order", WebUtility.HtmlEncode(data.full_name_order));
            ReplaceTag(ref result, "email_order", WebUtility.HtmlEncode(data.email_order));
            ReplaceTag(ref result, "telephone_order", WebUtility.HtmlEncode(data.telephone_order));
            ReplaceTag(ref result, "comment_order", WebUtility.HtmlEncode(data.comment_order));
            ReplaceTag(ref result, "comment_project", WebUtility.HtmlEncode(data.comment_project));
            ReplaceTag(ref result, "price_order", WebUtility.HtmlEncode(data.price_order));

            InsertModelDataTable(ref result, "table_model", data.modelTableData);
            InsertFabricsDataTable(ref result, "table_fabric", data.fabricTableData);
            
            return result;
        }

        /// <summary>
        /// A null texture, or a null result from JPG encoding, replaces the marker with an empty
        /// string; otherwise the marker becomes an img element with a base64 data URI.
        /// </summary>
        protected void SetImage(ref string fullString, string tag, Texture2D texture)
        {
            if (texture == null)
            {
                SetEmptyTag(ref fullString, tag);
                return;
            }
            
            byte[] bytes = texture.EncodeToJPG();
            if (bytes == null)
            {
                SetEmptyTag(ref fullString, tag);
                Debug.LogWarning("Error set image to project " + texture.name);
                return;
            }

            string base64 = System.Convert.ToBase64String(bytes);
            string value = "<img src=\"data:image/jpg;base64, " + base64 + "\"/>";
            ReplaceTag(ref fullString, tag, value);
        }

        protected void SetEmptyTag(ref string fullString, string tag)
        {
            ReplaceTag(ref fullString, tag, "");
        }

        protected void InsertModelDataTable(ref string fullString, string tag, IEnumerable<HtmlTableData> dataTable)
        {
            // A null or empty table returns early and leaves its marker unreplaced in the output.
            if (dataTable == null || dataTable.Empty())
            {
                return;
            }
            
            StringBuilder stringBuilder = new StringBuilder();
            
            foreach (var data in dataTable)
            {
                // Rows with an empty value are skipped entirely, label included.
                if (string.IsNullOrEmpty(data.value))
                {
                    continue;
                }

                // Each row starts from a copy of the inspector snippet, whose own markers are
                // filled per row.
                string tableLine = modelTableInsert;
                
                ReplaceTag(ref tableLine, "table_model_name", WebUtility.HtmlEncode(data.name));
            
                // Only the value is encoded; the span and br wrapper stay as markup.
                string field = "<span>" + WebUtility.HtmlEncode(data.value) + "</span><br/>";
                ReplaceTag(ref tableLine, "table_model_value", field);

                stringBuilder.AppendLine(tableLine);
            }
            
            ReplaceTag(ref fullString, tag, stringBuilder.ToString());
        }

        protected void InsertFabricsDataTable(ref string fullString, string tag, IEnumerable<HtmlTableData> dataTable)
        {
            if (dataTable == null || dataTable.Empty())
            {
                return;
            }
            
            StringBuilder stringBuilder = new StringBuilder();

            foreach (var data in dataTable)
            {
                // Each fabric row becomes a bold name, its value and a line break; rows with empty
                // values are kept.
                stringBuilder.AppendLine("<strong>" + WebUtility.HtmlEncode(data.name) + "</strong> " + WebUtility.HtmlEncode(data.value) + "<br/>");
            }
            
            ReplaceTag(ref fullString, tag, stringBuilder.ToString());
        }

        protected void ReplaceTag(ref string fullString, string tag, string value)
        {
            fullString = fullString.Replace("/*" + tag + "*/", value);
        }
    }

    /// <summary>
    /// One name/value row for the model or fabric table.
    /// </summary>
    public class HtmlTableData
    {
        public string name;
        public string value;
    }

    /// <summary>
    /// Input for MakeHtml: text values for the template markers plus row lists for the two tables.
    /// </summary>
    public class HtmlTagData
    {
        public string date;

        public string order_number;
        public string telephone_project;

        public string full_name_order;
        public string email_order;

        public string telephone_order;
        public string comment_order;

        public string comment_project;

        public string price_order;
        
        public Texture2D imageProject;
        public Texture2D imageSofa;
        public Texture2D imageSelteVel;

        public IEnumerable<HtmlTableData> modelTableData;
        public IEnumerable<HtmlTableData> fabricTableData;
    }
}
