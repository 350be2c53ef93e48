namespace UnityEngine.UI.Extensions.ColorPicker
{
    public class ChangeWallColor : MonoBehaviour
    {
        [SerializeField] private Renderer _wall;

        public Color Color
        {
            // Renderer.material gives this renderer its own material copy, so only this wall
            // changes colour.
            get => _wall.material.color;
            set => _wall.material.color = value;
        }
    }
}
