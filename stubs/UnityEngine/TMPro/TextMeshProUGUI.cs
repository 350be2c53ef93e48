// Stand-in for TextMesh Pro's text components.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
