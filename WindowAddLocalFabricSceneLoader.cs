/*
 * Specializes the generic scene loader for the add-local-fabric window.
 */
using PelraTro.UiWindows.AuthorizationWindow;

public class WindowAddLocalFabricSceneLoader : SceneLoader<WindowAddLocalFabric>
{
}
