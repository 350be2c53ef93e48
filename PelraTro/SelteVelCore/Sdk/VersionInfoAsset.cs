/*
 * Asset, created from the editor menu, that holds the build date and time as text.
 */
using UnityEngine;

namespace PelraTro.SelteVelCore.Sdk
{
    [CreateAssetMenu(fileName = "Version Info", menuName = "Version Info")]
    public class VersionInfoAsset : ScriptableObject
    {
        [SerializeField] private string buildDateTime;

        public string BuildDateTime => buildDateTime;
    }
}
