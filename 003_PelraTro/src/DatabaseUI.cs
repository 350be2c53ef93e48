using UnityEngine;

public class DatabaseUI : MonoBehaviour
{
    public static DatabaseUI Instance { get; private set; }

    public Texture defaultTextureFabric;

    private void Awake()
    {
        Instance = this;
    }
}
