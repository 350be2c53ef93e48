/*
 * Keeps its GameObject alive when Unity loads a new scene.
 */
using UnityEngine;

public class DontDestroyOnLoadObject : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
