/*
 * Manages the single sofa model shown in the scene: it loads sofa entries and their fabrics,
 * places the chosen model under a container, and applies each part's fabric, offset, tiling and
 * angle to the renderer whose name matches that part. A singleton instance set in Awake holds the
 * current model, the container and a visibility flag, and the static methods all reach it through
 * that instance. LoadSofasList rebuilds the cache of ad models kept in SessionInfo.adsModels and
 * then calls SwitchSofa. SwitchSofa unloads the previous sofa, reuses or builds a model, and
 * raises the global update events. The OnDestroy handler resets those events to empty handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using Controllers;
using Session;
using UnityEngine;
using PelraTro.SelteVelCore;
using UniRx.Async;


/// <summary>
/// The static methods read and write CurrentModel, _sofaContainer and showSofa through instance, so
/// they need an Awake to have run on a live component first.
/// </summary>
public class SofaController : MonoBehaviour
{
    public Shader PartShader;

    /// <summary>
    /// Every displayed model is reparented under this transform, and its local position, rotation
    /// and scale are set relative to it.
    /// </summary>
    [SerializeField]
    private Transform _sofaContainer;

    /// <summary>
    /// Caps how many sofas LoadSofasList keeps when running in the editor; the next field does the
    /// same in a player build. With a value of 1, the loop keeps only index 0; with 0 or less, it
    /// keeps none.
    /// </summary>
    [SerializeField]
    private int
        countMaxAdsSofasInEditor = 1;

    [SerializeField]
    private int
        countMaxAdsSofasInPlayer = 1;

    /// <summary>
    /// The GameObject currently on display; UpdateSofaModelPartOne replaces it and GetSofaPieces
    /// reads its renderers.
    /// </summary>
    private GameObject CurrentModel;

    public static SofaController instance { get; private set; }

    private void Awake()
    {
        // The first instance to wake becomes the singleton; a later duplicate removes only its own
        // component and leaves its GameObject in place.
        if (instance == null)
        {
            instance = this;
        }
        else if (!Equals(instance))
        {
            Destroy(this);
        }
    }

    [Range(-0.5f, 1f)] private const float scaleModifier = 0.0027200002f;
    private const float fabricStandardScaleModifier = 61.76304f;
    /// <summary>
    /// The visibility wanted for the model; UpdateSofaModel applies it to each newly built model,
    /// so a sofa built while hidden stays hidden until ShowSofa.
    /// </summary>
    private bool showSofa { get; set; }


    /// <summary>
    /// Returns false on the first ad sofa that is not ready; with no ad sofas it returns true.
    /// </summary>
    private bool IsAllSofasReady()
    {
        foreach (var sofa in DataContainer.Sofas.Values.Where(t => t.showOnAds == true))
        {
            if (sofa.IsThisReady() == false)
                return false;
        }

        return true;
    }
    /// <summary>
    /// Refreshes the cached ad models for the given sofas and displays the first one by name. It
    /// caps the list, drops cached models that are not in it, loads textures, and builds up to five
    /// new models. It then switches to the first sofa, or unloads the current sofa when the capped
    /// list is empty. It always returns true.
    /// </summary>
    public async Task<bool> LoadSofasList(IEnumerable<SofaEntry> sofasList)
    {
        //Load sofas in collection on update collection

        MenuManager.Instance.ShowWindow(UIWindow.LoadSofaWindow, false, false);
        var loadSofaWindow = MenuManager.Instance.GetWindow(UIWindow.LoadSofaWindow) as UILoadSofaWindow;

        if (loadSofaWindow != null)
            loadSofaWindow.info.text = "Загрузка текстур";
        // The input is copied to a list so the cap loop can index it.
        var list=new List<SofaEntry>(sofasList);
        var loadSofasList = new List<SofaEntry>();
        for (int i = 0; i < list.Count; i++)
        {
            if (Application.isEditor)
            {
                if (i > countMaxAdsSofasInEditor - 1)
                    break;
            }
            else
            {
                if (i > countMaxAdsSofasInPlayer - 1)
                    break;
            }

            loadSofasList.Add(list[i]);
        }

        // Despite its name, this dictionary collects the cached models that are kept. Any cached
        // id missing from the capped list has its GameObject destroyed before the dictionary
        // replaces adsModels.
        var objectsOfSofasToDestroy = new Dictionary<string, GameObject>();
        var adsModelsIdList = Session.SessionInfo.adsModels.Keys;
        foreach (var sofaId in adsModelsIdList)
        {
            foreach (var loadSofa in loadSofasList)
            {
                if (loadSofa.id == sofaId)
                {
                    objectsOfSofasToDestroy.Add(sofaId, Session.SessionInfo.adsModels[sofaId]);
                    break;
                }
            }

            if (objectsOfSofasToDestroy.ContainsKey(sofaId) == false)
            {
                Destroy(Session.SessionInfo.adsModels[sofaId]);
            }
        }

        Session.SessionInfo.adsModels = objectsOfSofasToDestroy;
        // New ids get a null placeholder, so they count as ad sofas and the indexer below finds a
        // key for them.
        loadSofasList.ForEach(s =>
        {
            if (!Session.SessionInfo.adsModels.ContainsKey(s.id))
            {
                Session.SessionInfo.adsModels[s.id] = null;
            }
        });

        foreach (var sofaEntry in loadSofasList)
        {
            await sofaEntry.Load((Texture2D sofaTexture2D) => { });
        }

        // Ordinal sorting decides both which five models are prepared and which sofa is shown
        // first; for example "Beta", "alpha" and "Alpha" sort as "Alpha", "Beta", "alpha".
        loadSofasList.Sort((a, b) => String.CompareOrdinal(a.name, b.name));

        int loadWindowMaxProgress = 5;
        // Model preparation is capped at five; with three sofas the progress text runs from 1/3 to
        // 3/3.
        int textLoadSofaModelCount = Mathf.Min(loadWindowMaxProgress, loadSofasList.Count);

        for (int i = 0; i < textLoadSofaModelCount; i++)
        {
            var sofaEntry = loadSofasList[i];
            // A model kept from an earlier call is reused and not rebuilt.
            if (Session.SessionInfo.adsModels[sofaEntry.id] != null)
                continue;

            if (loadSofaWindow != null)
                loadSofaWindow.info.text =
                    $"Подготовка {sofaEntry.name.ToUpper()} [{i + 1}/{textLoadSofaModelCount}]";

            if (sofaEntry.IsThisReady() == false)
                await sofaEntry.LoadObject(sofaEntry.LoadAction, null);

            await UpdateSofaModel(sofaEntry, sofaEntry.BundleObject,
                o =>
                {
                    // The built model is stored only if its id is still a key in adsModels.
                    if (Session.SessionInfo.adsModels.ContainsKey(sofaEntry.id))
                    {
                        o.name = sofaEntry.name;
                        Session.SessionInfo.adsModels[sofaEntry.id] = o;
                    }
                }, false);

            foreach (var part in sofaEntry.parts)
            {
                // Parts without a fabric get the default fabric id before their textures are
                // loaded.
                if (part.Fabric == null) part.fabricId = DataContainer.Fabrics.GetDefaultFabric().id;

                Debug.Log("-----LOAD TEXTURE FOR model: " + sofaEntry.name.ToUpper() + ", part: " + part.partName +
                          ", texture: " + part.Fabric?.name);
                await part.Fabric?.Load((Sprite sprite) => { });
            }
        }

        if (loadSofasList != null && loadSofasList.Count > 0)
            await SwitchSofa(loadSofasList[0], null);
        else
        {
            if (Session.SessionInfo.CurrentSofa != null)
            {
                Session.SessionInfo.CurrentSofa.Unload(true);
                Session.SessionInfo.CurrentSofa = null;
            }
        }

        return true;
    }


    /// <summary>
    /// Maps the cached ad model ids back to sofa entries, skipping ids that DataContainer no longer
    /// holds. It returns an empty list when adsModels is null.
    /// </summary>
    private static ICollection<SofaEntry> GetSofasAdsInCurrent()
    {
        var s = new List<SofaEntry>();



        if (Session.SessionInfo.adsModels != null)
        {
            foreach (var sofaId in Session.SessionInfo.adsModels.Keys)
            {
                if (DataContainer.Sofas.TryGetValue(sofaId, out var sofa))
                {
                    s.Add(sofa);
                }
            }
        }

        return s;
    }

    /// <summary>
    /// Selects the sofas whose productId occurs in any project; the HashSet collapses products that
    /// appear in several projects.
    /// </summary>
    private static SofaEntry[] GetSofasInProjects()
    {
        var productIdsInProjects = GetProductIdsInAllProjects();
        return DataContainer.Sofas.Values.Where(t => productIdsInProjects.Contains(t.productId)).ToArray();
    }


    private static HashSet<int> GetProductIdsInAllProjects()
    {
        HashSet<int> ids = new HashSet<int>();
        foreach (var project in SessionInfo.ProjectsCollection.GetProjects())
        {
            foreach (var projectSofaProductId in project.Products)
            {
                ids.Add(projectSofaProductId);
            }
        }

        return ids;
    }

    public void ClearModel()
    {
        if (CurrentModel != null)
        {
            Destroy(CurrentModel.gameObject);
            CurrentModel = null;
        }
    }

    /// <summary>
    /// Makes the given model the current one. It puts the model under the container, switches it
    /// on, removes its DontDestroyOnLoadObject component, and resets its local transform. It then
    /// applies a uniform scale, so a modelScaleFactor of 0.01 gives (0.01, 0.01, 0.01). Materials
    /// are left untouched.
    /// </summary>
    public static void UpdateSofaModelPartOne(SofaEntry sofaEntry, GameObject model)
    {
        if (model == null)
            return;

        instance.CurrentModel = model;
        instance.CurrentModel.transform.SetParent(instance._sofaContainer);
        instance.CurrentModel.gameObject.SetActive(true);
        var component = instance.CurrentModel.GetComponent<DontDestroyOnLoadObject>();
        if (component != null)
        {
            Destroy(component);
        }

        instance.CurrentModel.transform.localRotation = Quaternion.identity;
        instance.CurrentModel.transform.localPosition = Vector3.zero;
        instance.CurrentModel.transform.localScale = Vector3.one;

        instance.CurrentModel.transform.localScale = new Vector3(
            sofaEntry.modelScaleFactor,
            sofaEntry.modelScaleFactor,
            sofaEntry.modelScaleFactor
        );

        instance.CurrentModel.gameObject.name = model.name;
    }

    /// <summary>
    /// Applies the entry's stored settings to every renderer of the current model, including
    /// inactive ones, using an exact name match on the part. Each piece gets its fabric first, then
    /// its offset, tiling and angle. The loop finishes within a single step before the coroutine
    /// ends.
    /// </summary>
    public static IEnumerator UpdateSofaPieces(SofaEntry sofaEntry)
    {
        foreach (var sofaPiece in GetSofaPieces())
        {
            var sofaPartEntry = sofaEntry.parts.FirstOrDefault(t => t.partName.Equals(sofaPiece.name));

            SofaModelUtil.SwitchMaterialForTexture(
                sofaEntry,
                sofaPiece.GetComponent<Renderer>(),
                sofaPartEntry?.Fabric
            );
            // MoveMaterial adds a part for a renderer that has none, so the parts list can grow
            // while this loop runs.
            sofaPartEntry ??= sofaEntry.parts.First(t => t.partName.Equals(sofaPiece.name));
            MoveMaterial(
                sofaEntry,
                sofaPiece.GetComponent<Renderer>(),
                sofaPartEntry.offset
            );
            SofaModelUtil.ScaleMaterial(sofaEntry,
                sofaPiece.GetComponent<Renderer>(),
                sofaPartEntry.tiling
            );
            RotateMaterial(sofaPiece.GetComponent<Renderer>(), sofaPartEntry.angle);
        }
        yield break;
    }

    /// <summary>
    /// With a null model it stops without calling result. Otherwise it installs the model, applies
    /// the part settings, sets the model's visibility from showSofa, raises UpdateSofa, and passes
    /// the model to result.
    /// </summary>
    public static IEnumerator UpdateSofaModel(SofaEntry sofaEntry, GameObject model, Action<GameObject> result,
        bool forceDefault = false)
    {
        if (model == null)
            yield break;

        UpdateSofaModelPartOne(sofaEntry, model);
        yield return UpdateSofaPieces( sofaEntry);

        instance.CurrentModel.SetActive(instance.showSofa);

        GlobalEvents.UpdateSofa.Invoke();
        result?.Invoke(model);
    }

    /// <summary>
    /// The name match is exact and case-sensitive, unlike the case-insensitive match in
    /// SwitchMaterialForTexture.
    /// </summary>
    public static Renderer GetSofaPiece(SofaEntry.SofaPart part)
    {
        var pieces=GetSofaPieces();

        return pieces.FirstOrDefault(t => t.name.Equals(part.partName));
    }

    /// <summary>
    /// Returns the point nearest to caster on any active collider's axis-aligned bounds. It returns
    /// caster itself when there is no instance or model, and the model's position when the model
    /// has no colliders. For example, bounds points at (2,0,0) and (1,0,0) for a caster at the
    /// origin give (1,0,0).
    /// </summary>
    public static Vector3 ClosePointOnBounds(Vector3 caster)
    {
        if (instance == null)
        {
            return caster;
        }

        if (instance.CurrentModel == null)
        {
            return caster;
        }

        var colliders = instance.CurrentModel.GetComponentsInChildren<Collider>().ToList();
        if (colliders.FirstOrDefault() == null)
        {
            return instance.CurrentModel.transform.position;
        }

        Vector3 first = colliders.FirstOrDefault().ClosestPointOnBounds(caster);

        foreach (Collider c in colliders)
        {
            Vector3 curr = c.ClosestPointOnBounds(caster);
            if (Vector3.Distance(curr, caster) < Vector3.Distance(first, caster))
            {
                first = curr;
            }
        }

        return first;
    }

    /// <summary>
    /// Each call builds a new list, and inactive renderers are included.
    /// </summary>
    public static List<Renderer> GetSofaPieces()
    {
        if (instance.CurrentModel == null)
            return new List<Renderer>();

        return instance.CurrentModel.GetComponentsInChildren<Renderer>(true).ToList();
    }

    /// <summary>
    /// Uses white as the outline colour.
    /// </summary>
    public static void OutlineMaterial(Renderer pieceRenderer, float outline)
    {
        OutlineMaterial(pieceRenderer, outline, Color.white);
    }

    public static void OutlineMaterial(Renderer pieceRenderer, float outline, Color color)
    {
        if (pieceRenderer == null)
            return;

        // Renderer.material gives this renderer its own material instance, so the change does not
        // reach other renderers that share the asset.
        pieceRenderer.material.SetColor("_OutlineColor", color);
        pieceRenderer.material.SetFloat("_OutlineWidth", outline);
    }

    /// <summary>
    /// Sets every piece's outline width to zero and then outlines only the given piece. The given
    /// piece is also in the loop, so its own values must be set after the loop.
    /// </summary>
    public static void  OutlineOneMaterial(Renderer pieceRenderer, float outline, Color color)
    {
        if (pieceRenderer == null)
            return;
        foreach (var renderer in GetSofaPieces())
        {
            renderer.material.SetColor("_OutlineColor", color);
            renderer.material.SetFloat("_OutlineWidth", 0);
        }
        pieceRenderer.material.SetColor("_OutlineColor", color);
        pieceRenderer.material.SetFloat("_OutlineWidth", outline);
    }

    public static void EmmissionOneMaterial(Renderer pieceRenderer, Color color)
    {
        if (pieceRenderer == null)
            return;
        foreach (var renderer in GetSofaPieces())
        {
            renderer.material.SetColor("_Illumi", color);
        }
        pieceRenderer.material.SetColor("_Illumi", color);
    }
    
    /// <summary>
    /// Resets every piece's colour to white and then tints only the given piece.
    /// </summary>
    public static void HighlightOneMaterial(Renderer pieceRenderer, Color color)
    {
        if (pieceRenderer == null)
            return;
        foreach (var renderer in GetSofaPieces())
        {
            renderer.material.color = UnityEngine.Color.white;
        }
        pieceRenderer.material.color = color;
    }
    

   

    /// <summary>
    /// Only Vector2.left and Vector2.right have an effect: left adds 0.7851 to _Angle and right
    /// subtracts it. For example, 0 becomes 0.7851 after one left, and 0 becomes -1.5702 after two
    /// rights. Any other vector leaves the angle unchanged.
    /// </summary>
    public static void RotateMaterial(Renderer pieceRenderer, Vector2 rotation)
    {
        if (rotation.Equals(Vector2.left))
        {
            RotateMaterial(pieceRenderer, pieceRenderer.material.GetFloat("_Angle") + 0.7851f);
        }

        if (rotation.Equals(Vector2.right))
        {
            RotateMaterial(pieceRenderer, pieceRenderer.material.GetFloat("_Angle") - 0.7851f);
        }
    }

    /// <summary>
    /// Sets _Angle to an absolute value, not a step.
    /// </summary>
    public static void RotateMaterial(Renderer pieceRenderer, float angle)
    {
        pieceRenderer.material.SetFloat("_Angle", angle);
    }

    /// <summary>
    /// Stores the offset on the matching part and then shows it. When the entry has no part with
    /// this renderer's name, a part is added that has no fabric and is not steady. This changes the
    /// entry itself.
    /// </summary>
    public static void MoveMaterial(SofaEntry sofaEntry, Renderer pieceRenderer, Vector2 offset)
    {
        var sofaPart = sofaEntry.parts.FirstOrDefault(t => t.partName.Equals(pieceRenderer.name));
        if (sofaPart == null)
        {
            sofaPart = new SofaEntry.SofaPart
            {
                fabricId = null,
                partName = pieceRenderer.name,
                steady = false,
                offset = offset
            };
            sofaEntry.parts.Add(sofaPart);
        }
        else
        {
            sofaPart.offset = offset;
        }

        // The offset is written to the main texture offset, to _MainTex, and to _UVOffset with
        // zero z and w, so shaders that read any of these receive it.
        pieceRenderer.material.mainTextureOffset = sofaPart.offset;
        pieceRenderer.material.SetTextureOffset("_MainTex", sofaPart.offset);
        pieceRenderer.material.SetVector("_UVOffset", new Vector4(sofaPart.offset.x, sofaPart.offset.y, 0, 0));
    }

    /// <summary>
    /// Applies one fabric to every part that is not steady; renderers with no matching part count
    /// as not steady. The decor flag picks exactly one group: with decor false, "seat" changes and
    /// "dekor_pillow" does not. The material-updated event is raised once, after all pieces are
    /// done.
    /// </summary>
    public static void SwitchMaterialForAllTextures(SofaEntry sofaEntry, FabricEntry fabricEntry, bool decor = false)
    {
        foreach (Renderer sofaPiece in GetSofaPieces())
        {
            var sofaPieceId = sofaEntry.parts.FirstOrDefault(t => t.partName.Equals(sofaPiece.name));
            if (sofaPieceId == null || !sofaPieceId.steady)
            {
                if ((decor && sofaPiece.name.StartsWith("dekor")) ||
                    (!decor && !sofaPiece.name.StartsWith("dekor")))
                {
                    SofaModelUtil.SwitchMaterialForTexture(sofaEntry,
                        sofaPiece.GetComponent<Renderer>(), fabricEntry, false);
                }
            }
        }

        GlobalEvents.SofaMaterialUpdatedAction.Invoke(sofaEntry);
    }

    /// <summary>
    /// Finds the piece by a case-insensitive name match and does nothing if none is found. No event
    /// is raised here.
    /// </summary>
    public static void SwitchMaterialForTexture(SofaEntry sofaEntry, SofaEntry.SofaPart sofaPart,
        FabricEntry fabricEntry, bool callUpdateAction = true)
    {
        var piece = GetSofaPieces().FirstOrDefault(t =>
            t.gameObject.name.Equals(sofaPart.partName, StringComparison.OrdinalIgnoreCase));
        if (piece != null)
        {
            SofaModelUtil.SwitchMaterialForTexture(sofaEntry,
                piece.GetComponent<Renderer>(), fabricEntry, false);
        }
    }

    /// <summary>
    /// Picks the first dictionary entry whose showOnAds equals adsView. If none matches, SwitchSofa
    /// receives null, logs an error and passes null to result.
    /// </summary>
    public static IEnumerator SwitchToFirstSofa(bool adsView = false, Action<SofaEntry> result = null)
    {
        
        yield return SwitchSofa(
            DataContainer.Sofas.FirstOrDefault(t => t.Value.showOnAds == adsView).Value,
            result);
    }

    /// <summary>
    /// Both the warning case and a null next element leave the current sofa unchanged. The switch
    /// passes forceToDefault false, so the entry's in-memory part settings are kept rather than
    /// read again from disk.
    /// </summary>
    public static IEnumerator SwitchToNextSofa(bool adsView = false, Action<SofaEntry> result = null)
    {
        if (SessionInfo.CurrentSofa == null)
        {
            Debug.LogWarning("Current sofa is null. Please select sofa first for switch to the next sofa");
            yield break;
        }

        ICollection<SofaEntry> sofaEntries = null;
        if (adsView)
        {
            sofaEntries = GetSofasAdsInCurrent();
        }
        else
        {
            sofaEntries = GetSofasInProjects();
        }

        // The pool is the cached ad sofas or the sofas used in projects, depending on adsView.
        var nextElement = sofaEntries.ToArray().GetNextElement(SessionInfo.CurrentSofa);

        if (nextElement != null)
        {
            yield return SwitchSofa(nextElement, result, true, false);
        }
        yield return null;
    }

    /// <summary>
    /// Mirrors SwitchToNextSofa but steps backwards, and logs an error rather than a warning when
    /// no sofa is selected.
    /// </summary>
    public static IEnumerator SwitchToPreviousSofa(bool adsView = false, Action<SofaEntry> result = null)
    {
        if (SessionInfo.CurrentSofa == null)
        {
            Debug.LogError("Current sofa is null. Please select sofa first for switch to the next sofa");
            yield break;
        }

        ICollection<SofaEntry> sofaEntries = null;
        if (adsView)
        {
            sofaEntries = GetSofasAdsInCurrent();
        }
        else
        {
            sofaEntries = GetSofasInProjects();
        }

        var previousElement = sofaEntries.ToArray().GetPreviousElement(SessionInfo.CurrentSofa);

        if (previousElement != null)
        {
            yield return SwitchSofa(previousElement, result, true, false);
        }

        yield return null;
    }


    /// <summary>
    /// Random.Range with integer bounds excludes the upper bound, so any index of the sofa list can
    /// be picked.
    /// </summary>
    public static IEnumerator SwitchToRandomSofa(bool adsView = false, Action<SofaEntry> result = null)
    {
        var randomSofa = DataContainer.Sofas.Values.ToList()[UnityEngine.Random.Range(0,
            DataContainer.Sofas.Values.Count)];


        // It draws again only while at least one ad sofa exists, so the retries can end. If no ad
        // sofa exists, the non-ad pick is used.
        if (adsView && randomSofa.showOnAds == false && DataContainer.Sofas.Values.Any(sofa => sofa.showOnAds))
        {
            //Костыль
            yield return SwitchToRandomSofa(true, result);
        }

        else
        {
            yield return SwitchSofa(randomSofa, result);
        }
    }

    /// <summary>
    /// Forces a fresh read from disk, which discards unsaved changes on the entry.
    /// </summary>
    public static IEnumerator SwitchSofaToDefault(SofaEntry sofaEntry, Action<SofaEntry> result = null,
        bool setActive = true)
    {
        yield return SwitchSofa(sofaEntry, result, setActive, true);
    }

    /// <summary>
    /// Waits for a fixed update, then makes sofaEntry the current sofa. With forceToDefault, the
    /// entry is replaced by the copy read from disk under the same id. The previous sofa is
    /// unloaded, or only hidden if it is a cached ad model. A cached ad model is reused without
    /// rebuilding its pieces; any other model is built through UpdateSofaModel. Events and result
    /// come before the unused-asset cleanup and the final setActive.
    /// </summary>
    public static IEnumerator SwitchSofa(SofaEntry sofaEntry, Action<SofaEntry> result = null, bool setActive = true,
        bool forceToDefault = true)
    {
        yield return new WaitForFixedUpdate();

        if (forceToDefault && sofaEntry != null)
        {
            yield return DataContainer.Sofas.ReadFromDiskAsync().ToCoroutine();
            sofaEntry = DataContainer.Sofas[sofaEntry.id];
        }

        if (sofaEntry == null)
        {
            Debug.LogError("Sofa is not ready. " + sofaEntry?.id);
            result?.Invoke(null);
            yield break;
        }

        // This snapshot of ad ids is taken before the build callback can fill a null placeholder.
        var adsModelsIdList = Session.SessionInfo.adsModels.Keys.ToList();
        // The current fabric is unloaded only if no cached ad sofa uses it on any part.
        if (Session.SessionInfo.CurrentFabric != null)
        {
            //any other sofas is current ad model then unload fabric
            if (adsModelsIdList.FirstOrDefault(f =>
                    DataContainer.Sofas[f].parts.FirstOrDefault(p => p.fabricId ==
                                                                     Session.SessionInfo.CurrentFabric.id) != null) ==
                null)
            {
                Session.SessionInfo.CurrentFabric.Unload();
            }
        }

        if (Session.SessionInfo.CurrentSofa != null)
        {
            var isCurrentTheAdSofa = adsModelsIdList.Contains(Session.SessionInfo.CurrentSofa.id);

            // A non-ad sofa releases its fabrics and its model. An ad sofa only has its cached
            // model turned off, so it can be shown again without loading.
            if (isCurrentTheAdSofa == false)
            {
                foreach (var sofaPart in Session.SessionInfo.CurrentSofa.parts)
                {
                    sofaPart.Fabric?.Unload();
                }

                Session.SessionInfo.CurrentSofa.Unload(true);
            }
            else if (Session.SessionInfo.adsModels.ContainsKey(Session.SessionInfo.CurrentSofa.id))
            {
                Session.SessionInfo.adsModels[Session.SessionInfo.CurrentSofa.id]?.SetActive(false);
            }

            SessionInfo.SelectSofa(sofaEntry);
        }

        if (sofaEntry.IsThisReady() == false)
        {
            Debug.Log("-------sofaEntryId.LoadObject-------- " + sofaEntry.id);
            yield return sofaEntry.LoadObject(sofaEntry.LoadAction, null);
        }

        var isTheAdSofa = adsModelsIdList.Contains(sofaEntry.id);
        var adModel = isTheAdSofa ? Session.SessionInfo.adsModels[sofaEntry.id] : null;

        // The sofa is selected before the fabric and collection are reset and before listeners
        // hear SofaEntityUpdatedAction.
        SessionInfo.SelectSofa(sofaEntry);

        SessionInfo.ResetFabric();
        SessionInfo.ResetCollection();

        GlobalEvents.SofaEntityUpdatedAction.Invoke(Session.SessionInfo.CurrentSofa);

        // A null placeholder also leads here, and the callback then fills the cache with the built
        // model.
        if (isTheAdSofa == false || adModel == null)
        {
            Debug.Log("-------sofaEntryId.UpdateSofaModel-------- " + sofaEntry.id);
            yield return UpdateSofaModel(Session.SessionInfo.CurrentSofa,
                Session.SessionInfo.CurrentSofa?.BundleObject, o =>
                    {
                        if (isTheAdSofa)
                        {
                            Session.SessionInfo.adsModels[sofaEntry.id] = o;
                            adModel = o;
                        }
                    }, forceToDefault);
        }
        else
        {
            // A reused model keeps the materials set when it was built, so only its placement is
            // redone.
            adModel.SetActive(true);
            UpdateSofaModelPartOne(sofaEntry, adModel);
        }

        // This warns when no model could be obtained and hides the current model.
        if (Session.SessionInfo.CurrentSofa?.BundleObject == null)
        {
            MenuManager.Instance.ActionShowMessage("Не получилось загрузить модель", delegate { }, null);
            SofaController.instance.CurrentModel.Hide();
        }

        SessionInfo.SelectSofa(Session.SessionInfo.CurrentSofa);
        GlobalEvents.SofaModelUpdateAction.Invoke(Session.SessionInfo.CurrentSofa);
        result?.Invoke(Session.SessionInfo.CurrentSofa);
        
        yield return SessionInfo.UnloadUnusedAssets();

        // Runs after UnloadUnusedAssets, so the model's final active state is set last.
        if (Session.SessionInfo.CurrentSofa?.BundleObject != null)
        {
            Session.SessionInfo.CurrentSofa?.BundleObject.SetActive(setActive);
        }
    }


    /// <summary>
    /// The model is turned on only when the current sofa has a loaded BundleObject. The flag is set
    /// either way, so a model built later also appears.
    /// </summary>
    public static void ShowSofa()
    {
        instance.showSofa = true;
        if (instance.CurrentModel != null)
        {
            if (Session.SessionInfo.CurrentSofa?.BundleObject)
            {
                instance.CurrentModel.SetActive(instance.showSofa);
            }
        }

        GlobalEvents.SofaModelUpdateAction.Invoke(SessionInfo.CurrentSofa);
    }

    /// <summary>
    /// No bundle check is needed when hiding.
    /// </summary>
    public static void HideSofa()
    {
        instance.showSofa = false;

        if (instance.CurrentModel != null)
        {
            instance.CurrentModel.SetActive(instance.showSofa);
        }

        GlobalEvents.SofaModelUpdateAction.Invoke(SessionInfo.CurrentSofa);
    }

    /// <summary>
    /// Replaces the static event handlers with empty lambdas so old subscribers are dropped. This
    /// file invokes those events without null checks, so they must not be null. UpdateSofa is not
    /// reset here.
    /// </summary>
    void OnDestroy()
    {
        GlobalEvents.HideSofaPartFabricAction = () => { };
        GlobalEvents.ShowSofaPartFabricAction = (a) => { };
        GlobalEvents.SofaEntityUpdatedAction = (a) => { };
        GlobalEvents.SofaMaterialUpdatedAction = (a) => { };
        GlobalEvents.SofaModelUpdateAction = (a) => { };
    }
}
