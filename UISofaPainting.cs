/*
 * Lets the user drag a fabric tile onto the sofa model and shows which fabric a sofa part uses.
 * While IsActive is set, Update raycasts from the mouse each frame and stores the hovered part in
 * _sofaRenderer and _sofaPart. After the cursor rests, Update shows the part's fabric through
 * GlobalEvents and tints its material. The drag callbacks read that shared state: StartDragFabric
 * loads the fabric, DraggableDrag previews or paints it on hovered parts, and DraggableEndDrag
 * keeps it. _previousSofaRenderer and _previousFabric remember the part being previewed so its own
 * fabric can be restored.
 */
using PelraTro.SelteVelCore.Data.Entry;
using Controllers;
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using FileExtension.sdk.Tools;
using static Session.SessionInfo;
using PelraTro.SelteVelCore;

public class UISofaPainting : MonoBehaviour
{
    public const string DekorPrefixName = "dekor";

    public static UISofaPainting Instance { get; private set; }

    [SerializeField] private UIItemTile _draggableItem;

    /// <summary>
    /// The countdown is reset to popupFirstShowDelay + returnMaterialDelay, which is 6 s with the
    /// defaults. The popup and tint appear when it passes returnMaterialDelay, after 3 s of rest,
    /// and the tint is cleared when it reaches 0, 3 s later.
    /// </summary>
    public float returnMaterialDelay = 3f;
    public float popupFirstShowDelay = 3f;

    private FabricEntry _previousFabric;
    private FabricEntry _draggableFabric;

    private Renderer _sofaRenderer;
    private SofaEntry.SofaPart _sofaPart;
    private Material _previousSofaMaterial;

    private Renderer _previousSofaRenderer;
    private SofaEntry.SofaPart _previousSofaPart;

    private float waitingTimer;
    private Vector3 _previousMousePosition;

    private void Awake()
    {
        // The first instance becomes Instance. A later one destroys only this component, not its
        // GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (!Equals(Instance))
        {
            Destroy(this);
        }
    }

    public static FabricEntry DefaultSofaFabric { get; private set; }

    public static bool IsActive = false;
    public static bool IsEnableDragging { get; private set; }
    public static bool IsFabricLoading { get; private set; } = false;
    public static bool IsInteractable = true;

    private void Start()
    {
        waitingTimer = popupFirstShowDelay;
    }

    void Update()
    {
        if (Camera.main == null || !IsActive)
        {
            return;
        }

        if (Session.SessionInfo.CurrentSofa != null)
        {
            ClearAllParts();
        }

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        Transform choosedSofaPartTransform = null;
        var isPieceHit = false;

        // RaycastAll returns hits in no set order, so they are sorted to pick the nearest matching
        // piece.
        var hits = Physics.RaycastAll(ray);
        if (hits != null)
        {
            Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));
            foreach (RaycastHit hit in hits)
            {
                var transform = hit.transform;
                if (transform.tag.Equals("sofaPiece"))
                {
                    // Pieces named with the "dekor" prefix match only when the dragged fabric is
                    // FabricType.Декор. Other pieces match only when it isn't. With nothing
                    // dragged, _draggableFabric is null, so only non-dekor pieces count.
                    var isDekorFabric = _draggableFabric?.type == FabricType.Декор;
                    if (transform.name.StartsWith(DekorPrefixName) && isDekorFabric
                        || (!transform.name.StartsWith(DekorPrefixName) && !isDekorFabric))
                    {
                        isPieceHit = true;
                        choosedSofaPartTransform = hit.collider.transform;
                        break;
                    }
                }
            }
        }

        // With no usable part under the cursor, the tint is cleared. During a drag, the previewed
        // part gets its own fabric back, or the default fabric if its own isn't loaded.
        if (!isPieceHit || Session.SessionInfo.CurrentSofa == null || !IsInteractable)
        {
            if (_previousSofaMaterial != null)
            {
                _previousSofaMaterial.SetColor("_Illumi", Color.black);
            }

            if ((_previousFabric != null) && (_previousSofaRenderer != null) && IsEnableDragging)
            {
                if (_previousFabric.IsLoaded)
                {
                    SofaModelUtil.SwitchMaterialForTexture(Session.SessionInfo.CurrentSofa, _previousSofaRenderer, _previousFabric, true);
                }
                else
                {
                    FabricEntry fabric = DataContainer.Fabrics.GetDefaultFabric();
                    SofaModelUtil.SwitchMaterialForTexture(Session.SessionInfo.CurrentSofa, _previousSofaRenderer, fabric, true);
                }

                _previousSofaRenderer = null;
                _previousFabric = null;
            }

            GlobalEvents.HideSofaPartFabricAction?.Invoke();
            _sofaRenderer = null;
            return;
        }

        if (choosedSofaPartTransform == null)
            return;

        _sofaRenderer = choosedSofaPartTransform.gameObject.GetComponent<Renderer>();

        if (!SofaController.GetSofaPieces().Contains(_sofaRenderer))
            return;

        // A part is matched to its renderer by name. Steady parts are never hovered or painted.
        _sofaPart = Session.SessionInfo.CurrentSofa.parts.FirstOrDefault(t =>
            t.partName.Equals(_sofaRenderer.name));

        if (_sofaPart != null && _sofaPart.steady)
            return;

        if (!SofaController.GetSofaPieces().Contains(_sofaRenderer))
            return;


        waitingTimer -= Time.deltaTime;

        // Any mouse move or scroll restarts the countdown.
        if (_previousMousePosition != Input.mousePosition || Input.mouseScrollDelta != Vector2.zero)
        {
            _previousMousePosition = Input.mousePosition;
            ResetSofaPart();
        }

        if (waitingTimer <= 0 && _previousSofaMaterial != null)
        {
            _previousSofaMaterial.SetColor("_Illumi", Color.black);
        }

        // The window reaches one frame's deltaTime on each side of returnMaterialDelay, so the
        // popup fires as the countdown passes it and not on every later frame.
        if (waitingTimer < returnMaterialDelay + Time.deltaTime && waitingTimer > returnMaterialDelay - Time.deltaTime
            && !IsEnableDragging && _sofaPart != null && DataContainer.Fabrics.GetValueOrDefault(_sofaPart.fabricId) != null)
        {
            GlobalEvents.ShowSofaPartFabricAction.Invoke(DataContainer.Fabrics[_sofaPart.fabricId]);
            // The material is kept so that later resets can set "_Illumi" back to black.
            _previousSofaMaterial = _sofaRenderer.material;
            _previousSofaMaterial.SetColor("_Illumi", new Color(0.1f, 0.1f, 0.1f, 1f));
        }

        // Moving onto another part also restarts the countdown and hides the popup.
        if (_previousSofaPart != _sofaPart)
        {
            ResetSofaPart();
        }
    }

    //Called by Simple Drag and Drop scripts (don't remove)
    public void DraggableBeginDrag()
    {
        if (IsFabricLoading || IsEnableDragging)
        {
            // With LeftShift or LeftControl held, clearing _previousSofaMaterial makes BrushParts'
            // LeftControl material check pass on the first part reached.
            _draggableItem.gameObject.SetActive(true);

            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftControl))
            {
                _sofaRenderer = null;
                _previousSofaMaterial = null;
            }
        }
    }

    //Called by Simple Drag and Drop scripts (don't remove)
    public void DraggableDrag(Vector2 position)
    {
        if (IsFabricLoading || IsEnableDragging)
        {
            _draggableItem.transform.position = position;
            Debug.Log($"{_sofaPart == null} - {_sofaPart?.steady} - {_sofaRenderer}");

            // Painting waits until the fabric has loaded and a non-steady part is hovered.
            if (_sofaPart != null && !_sofaPart.steady && _sofaRenderer != null && !IsFabricLoading)
            {
                BrushParts();
                SelectParts();
            }
        }
    }

    //Called by Simple Drag and Drop scripts (don't remove)
    public void DraggableEndDrag()
    {
        IsEnableDragging = false;
        if (_draggableItem != null)
            _draggableItem.gameObject.SetActive(false);

        // The dragged fabric is applied to the hovered part. If the default is still unset or is
        // the data default, this fabric becomes DefaultSofaFabric.
        if (!IsFabricLoading && (_sofaRenderer != null) && (_sofaPart != null) && (!_sofaPart.steady))
        {
            SofaModelUtil.SwitchMaterialForTexture(Session.SessionInfo.CurrentSofa, _sofaRenderer, _draggableFabric, true);
            if (DefaultSofaFabric == null || DefaultSofaFabric == DataContainer.Fabrics.GetDefaultFabric())
            {
                DefaultSofaFabric = _draggableFabric;
            }
        }
        // Clearing the preview state keeps Update and SelectParts from putting the old fabric
        // back.
        _previousSofaRenderer = null;
        _previousFabric = null;
    }

    //Called by Simple Drag and Drop scripts (don't remove)
    public void StartDragFabric(int fabricProductId, string title, Sprite sprite)
    {
        if (IsFabricLoading)
        {
            return;
        }

        _draggableItem.Init(title, "", sprite);
        var fabric = DataContainer.Fabrics[fabricProductId.ToString()];
        if (fabric == null)
        {
            return;
        }

        IsFabricLoading = true;

        // The old dragged fabric is unloaded only when no part of the current sofa uses it.
        if (_draggableFabric != null && !Session.SessionInfo.CurrentSofa.parts.Any(t => t.Fabric.id.Equals(_draggableFabric.id)))
        {
            _draggableFabric.Unload();
        }

        // Both loads clear IsFabricLoading and enable dragging, whichever finishes first. Only the
        // sprite-callback load sets _draggableFabric.
        StartCoroutine(fabric.Load(() => 
        {
            IsEnableDragging = true;
            IsFabricLoading =false;
        }, ImageQuality.MQ, ImageQuality.FullSize));
        
        StartCoroutine(fabric.Load((Sprite loadedSprite)=>
        {
            IsEnableDragging = true;
            _draggableFabric = fabric;
            IsFabricLoading = false;
        }, ImageQuality.MQ));
    }

    /// <summary>
    /// Change sofa part material
    /// </summary>
    private void BrushParts()
    {
        // LeftShift paints each part the cursor crosses and keeps no preview for restoring.
        // LeftControl paints the whole sofa and ends the drag at once.
        if (Input.GetKey(KeyCode.LeftShift) && _sofaPart.fabricId != _draggableFabric.id)
        {
            SofaModelUtil.SwitchMaterialForTexture(Session.SessionInfo.CurrentSofa, _sofaRenderer, _draggableFabric, true);
            if (DefaultSofaFabric == null || DefaultSofaFabric == DataContainer.Fabrics.GetDefaultFabric())
            {
                DefaultSofaFabric = _draggableFabric;
            }
        }

        if (Input.GetKey(KeyCode.LeftControl) && _sofaRenderer.material != _previousSofaMaterial)
        {
            SofaController.SwitchMaterialForAllTextures(Session.SessionInfo.CurrentSofa, _draggableFabric, _draggableFabric?.type == FabricType.Декор);
            DraggableEndDrag();
        }
    }

    /// <summary>
    /// Change all sofa texture 
    /// </summary>
    private void ClearAllParts()
    {
        // Ctrl+C resets every part to the data default fabric. The calls run once with the flag
        // false and once true, the same flag BrushParts derives from FabricType.Декор.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.C) && DefaultSofaFabric != DataContainer.Fabrics.GetDefaultFabric()
            && DataContainer.Fabrics.GetDefaultFabric() != null)
        {
            DefaultSofaFabric = DataContainer.Fabrics.GetDefaultFabric();
            SofaController.SwitchMaterialForAllTextures(CurrentSofa, DefaultSofaFabric, false);
            SofaController.SwitchMaterialForAllTextures(CurrentSofa, DefaultSofaFabric, true);
        }
    }

    /// <summary>
    /// Select sofa texture 
    /// </summary>
    private void SelectParts()
    {
        // On reaching a new part without Shift, the previous part gets its own fabric (or the
        // default) back. The new part's fabric is remembered, and then the dragged fabric is
        // previewed on it.
        if (_sofaRenderer != _previousSofaRenderer && !Input.GetKey(KeyCode.LeftShift))
        {
            if (_previousFabric != null && _previousSofaRenderer != null)
            {
                SofaModelUtil.SwitchMaterialForTexture(Session.SessionInfo.CurrentSofa, _previousSofaRenderer, _previousFabric, true);
                Debug.Log("Return to normal texture");
            }
            else if (_previousSofaRenderer != null)
            {
                FabricEntry fabric = DataContainer.Fabrics.GetDefaultFabric();
                SofaModelUtil.SwitchMaterialForTexture(Session.SessionInfo.CurrentSofa, _previousSofaRenderer, fabric, true);
            }

            _previousSofaRenderer = _sofaRenderer;
            _previousFabric?.Unload();
            _previousFabric = _sofaPart.Fabric;

            if (_draggableFabric != null)
            {
                SofaModelUtil.SwitchMaterialForTexture(Session.SessionInfo.CurrentSofa, _sofaRenderer, _draggableFabric, true);
            }   
        }
    }

    /// <summary>
    /// After this, the next fabric applied by drag becomes DefaultSofaFabric again.
    /// </summary>
    public static void ClearDefaultSofaFabric()
    {
        DefaultSofaFabric = null;
    }

    private void ResetSofaPart()
    {
        _previousSofaPart = _sofaPart;
        GlobalEvents.HideSofaPartFabricAction.Invoke();
        if (_previousSofaMaterial != null)
        {
            _previousSofaMaterial.SetColor("_Illumi", Color.black);
        }

        waitingTimer = popupFirstShowDelay + returnMaterialDelay;
    }
}
