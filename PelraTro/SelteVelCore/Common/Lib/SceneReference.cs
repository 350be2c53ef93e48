/*
 * Stores a scene name set in the inspector and exposes it read-only.
 */
using System;
using UnityEngine;

namespace PelraTro.SelteVelCore.Common.Lib
{
    [Serializable]
    public class SceneReference
    {
        [SerializeField] private string sceneName;

        public string SceneName => sceneName;
    }
}
