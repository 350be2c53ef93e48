/*
 * On Awake, builds a local fabric from a fixed image file and registers it in
 * DataContainer.Fabrics under its id, replacing any entry with that id.
 */
using PelraTro.SelteVelCore.Common;
using UnityEngine;

namespace PelraTro.SelteVelCore.Sdk.Tools {
    public class CreateLocalCollection : MonoBehaviour {
        private string pathToFile = @"G:\WorkingProjects\SelteVel\LocalFabric\Cats\Cats 01 (35.45.4).jpg";

        private void Start() {
        }

        public async void Awake() {
            var fabric = await CreateLocalFabricsTool.CreateLocalFabric(new Vector2(32, 32), pathToFile);
            DataContainer.Fabrics[fabric.id] = fabric;
        }
    }
}
