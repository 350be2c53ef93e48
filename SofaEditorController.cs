/*
 * Lets a user adjust the fabric on each sofa piece in the scene and keep the result. Each frame,
 * Update checks the U, R and P shortcuts first. It then raycasts from the mouse and edits the hit
 * piece's material only when every gate passes. Scene pieces are paired with session parts by
 * matching the renderer's name to partName. U copies renderer values into the session parts, R
 * stores the session sofa and its fabrics in DataContainer and starts a disk save, and P dumps
 * JSON.
 */
using Controllers;
using PelraTro.SelteVelCore.Data.Entry;
using System;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.EventSystems;
using PelraTro.SelteVelCore;

public class SofaEditorController : MonoBehaviour
{
    public KeyCode UpdateSofaKeyCode = KeyCode.U;

    public KeyCode PrintSofaKeyCode = KeyCode.P;

    public KeyCode SaveToFileSofaKeyCode = KeyCode.R;

    private Vector3 lastMousePosition;

    Material previousSofaMaterial = null;

    /// <summary>
    /// Starts false; Update edits nothing until other code sets it true.
    /// </summary>
    public static bool ApplyFabrics = false;

    /// <summary>
    /// Holds the running save so that SaveDataAsync can skip a request while an earlier save is
    /// still unfinished.
    /// </summary>
    private UniTask _saveDataTask;

    protected static SofaEditorController instance { get; private set; }

    /// <summary>
    /// Keeps one instance in the static property; a later duplicate removes only its own component,
    /// leaving its GameObject in place.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (!Equals(instance))
        {
            Destroy(this);
        }
    }

    private void ButtonActions()
    {
        if (Input.GetKeyDown(SaveToFileSofaKeyCode))
        {
            SaveToFileSofa();
        }

        if (Input.GetKeyDown(UpdateSofaKeyCode))
        {
            UpdateSofa();
        }

        if (Input.GetKeyDown(PrintSofaKeyCode))
        {
            PrintSofa();
        }
    }

    /// <summary>
    /// Adds or replaces the current sofa in DataContainer.Sofas under its id, then does the same in
    /// DataContainer.Fabrics for each matched piece's fabric. It stores whatever values the parts
    /// hold; U is what copies the renderers' tiling, offset and angle into them. The save is not
    /// awaited.
    /// </summary>
    private void SaveToFileSofa()
    {
        if (Session.SessionInfo.CurrentSofa != null)
        {
            DataContainer.Sofas[Session.SessionInfo.CurrentSofa.id] 
                = Session.SessionInfo.CurrentSofa;

            if (DataContainer.Sofas.ContainsKey(Session.SessionInfo.CurrentSofa.id))          
                DataContainer.Sofas[Session.SessionInfo.CurrentSofa.id] = Session.SessionInfo.CurrentSofa;


            foreach (var sofaPiece in SofaController.GetSofaPieces())
            {
                SofaEntry.SofaPart sofaPart 
                    = Session.SessionInfo.CurrentSofa.parts.FirstOrDefault(t => t.partName.Equals(sofaPiece.name));

                if (sofaPart != null && sofaPart.Fabric != null)
                {
                    DataContainer.Fabrics[sofaPart.Fabric.id] = sofaPart.Fabric;

                    if (DataContainer.Fabrics.ContainsKey(sofaPart.Fabric.id))                  
                        DataContainer.Fabrics[sofaPart.Fabric.id] = sofaPart.Fabric;
                }

            }

            _ = SaveDataAsync();
        }
    }

    /// <summary>
    /// Copies each matched piece's material tiling, the x and y of its _UVOffset vector, and its
    /// _Angle into the session part. It also copies _Glossiness into the part's fabric when there
    /// is one. Pieces with no part of the same name are skipped.
    /// </summary>
    private void UpdateSofa()
    {
        if (Session.SessionInfo.CurrentSofa != null)
        {
            foreach (var sofaPiece in SofaController.GetSofaPieces())
            {
                SofaEntry.SofaPart sofaPart = Session.SessionInfo.CurrentSofa.parts.FirstOrDefault(t => t.partName.Equals(sofaPiece.name));

                if (sofaPart != null)
                {
                    sofaPart.tiling = sofaPiece.GetComponent<Renderer>().material.mainTextureScale;
                    Vector4 offset = sofaPiece.GetComponent<Renderer>().material.GetVector("_UVOffset");
                    sofaPart.offset = new Vector2(offset.x, offset.y);
                    sofaPart.angle = sofaPiece.GetComponent<Renderer>().material.GetFloat("_Angle");
                    if (sofaPart.Fabric != null)
                        sofaPart.Fabric.textureApplyingGlossiness = sofaPiece.material.GetFloat("_Glossiness");

                }
            }
        }
    }

    /// <summary>
    /// Logs the sofa as JSON, puts the same JSON on the system clipboard, then logs each matched
    /// part's fabric separately.
    /// </summary>
    private void PrintSofa()
    {
        if (Session.SessionInfo.CurrentSofa != null)
        {
            Debug.Log(JsonUtility.ToJson(Session.SessionInfo.CurrentSofa));

            Clipboard = JsonUtility.ToJson(Session.SessionInfo.CurrentSofa);

            foreach (var sofaPiece in SofaController.GetSofaPieces())
            {
                SofaEntry.SofaPart sofaPart = Session.SessionInfo.CurrentSofa.parts.FirstOrDefault(t => t.partName.Equals(sofaPiece.name));

                if (sofaPart != null && sofaPart.Fabric != null)
                {
                    Debug.Log(JsonUtility.ToJson(sofaPart.Fabric));
                }

            }
        }
    }

    /// <summary>
    /// Starts a new disk save only once the previous task has completed, so a press during a
    /// running save is dropped rather than queued.
    /// </summary>
    private async UniTask SaveDataAsync()
    {
        if (_saveDataTask.IsCompleted)
        {
            _saveDataTask = DataContainer.SaveAllDataToDisc();
            await _saveDataTask;
        }
    }

    /// <summary>
    /// Replaces the session sofa with the stored entry that has the same id and reapplies every
    /// part's fabric to the scene. If no entry matches, FirstOrDefault yields a default pair whose
    /// Value is null, and the method returns. The loop runs over an array copy of the parts.
    /// </summary>
    public static void RevertAllFabrics()
    {
        SofaEntry sofa = Session.SessionInfo.CurrentSofa;

        if (sofa != null)
            sofa = DataContainer.Sofas.FirstOrDefault(t => t.Key.Equals(sofa.id)).Value;

        if (sofa?.parts == null)
            return;

        SofaEntry.SofaPart[] parts = sofa.parts.ToArray();

        foreach (var part in parts)
        {
            if (part?.Fabric != null)
            {
                SofaController.SwitchMaterialForTexture(sofa, part, part.Fabric, true);
            }
        }
    }

    static string Clipboard
    {
        get =>GUIUtility.systemCopyBuffer; 
        set => GUIUtility.systemCopyBuffer = value;
    }

    /// <summary>
    /// Returns a new n by n row-major array turned a quarter turn; matrix needs at least n*n items.
    /// For n = 2, [a, b, c, d] becomes [c, a, d, b].
    /// </summary>
    static Color32[] RotateMatrix(Color32[] matrix, int n)
    {
        Color32[] ret = new Color32[n * n];

        for (int i = 0; i < n; ++i)
        {
            for (int j = 0; j < n; ++j)
            {
                ret[i * n + j] = matrix[(n - j - 1) * n + i];
            }
        }
        return ret;
    }

    private void Update()
    {        
        ButtonActions();

        // A pointer over UI stops all scene editing, though the shortcuts above have already run
        // this frame.
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        if (Camera.main == null) return;

        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
        {
            if (!hit.transform.tag.Equals("sofaPiece"))
            {
                return;
            }

            if (Session.SessionInfo.CurrentSofa == null)
            {
                return;
            }

            if (!Input.GetKey(KeyCode.LeftControl))
            {
                return;
            }

            if(!ApplyFabrics)
            {
                return;
            }

            // Only renderers listed by SofaController are editable, even when the collider carries
            // the tag.
            Renderer sofaRenderer = hit.collider.gameObject.GetComponent<Renderer>();

            if (!SofaController.GetSofaPieces().Contains(sofaRenderer))
            {
                return;
            }

            // This is null when no part matches the renderer name. The moves and scales below then
            // send absolute values instead of adjusting stored ones.
            SofaEntry.SofaPart sofaPart
               = Session.SessionInfo.CurrentSofa.parts.FirstOrDefault(t => t.partName.Equals(sofaRenderer.name));

            // A steady part is locked against every edit below.
            if(sofaPart != null && sofaPart.steady == true)
            {
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                if (Session.SessionInfo.CurrentFabric != null)
                {
                    // The fabric is switched inside the callback given to the sofa's Load
                    // coroutine, which is requested at full-size quality.
                    StartCoroutine(Session.SessionInfo.CurrentSofa.Load((Sprite sprite) =>
                    {
                        SofaModelUtil.SwitchMaterialForTexture(Session.SessionInfo.CurrentSofa, sofaRenderer, Session.SessionInfo.CurrentFabric, true);
                    },
                            ImageQuality.FullSize));
                }
        
            }

            if (Input.GetMouseButton(2))
            {
                // The difference works out to the current minus the last mouse position, divided
                // by 25. Dragging 50 px right gives x = 2. With a part and a deltaTime of 0.02,
                // offset x drops by 2 * 0.02 * 2 = 0.08.
                var mousePosDiff = lastMousePosition - Input.mousePosition;
                mousePosDiff /= -25;

                SofaController.MoveMaterial(Session.SessionInfo.CurrentSofa, sofaRenderer, sofaPart == null ? new Vector2(mousePosDiff.x, mousePosDiff.y) : sofaPart.offset + new Vector2(-mousePosDiff.x * Time.deltaTime * 2, -mousePosDiff.y * Time.deltaTime * 2));
            }

            MoveMaterial(sofaPart, sofaRenderer);

            // Scaling by scroll wheel or the Up and Down arrows needs this permission; moving,
            // resetting and rotating do not.
            var permission = Session.SessionInfo.UserData.PermissionsList
        .CheckPermission(Session.PermissionsNames.change_rapport_size);

            if (Input.mouseScrollDelta.magnitude > 0.1f & permission)
            {
                ScaleTexture(Input.mouseScrollDelta.y, sofaPart, sofaRenderer);
            }

            if (Input.GetKeyDown(KeyCode.Space))
            {
                SofaModelUtil.ScaleMaterial(Session.SessionInfo.CurrentSofa, sofaRenderer, Vector2.one);
                SofaController.MoveMaterial(Session.SessionInfo.CurrentSofa, sofaRenderer, Vector2.zero);
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.Q))
            {
                SofaController.RotateMaterial(sofaRenderer, Vector2.left);
            }

            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.E))
            {
                SofaController.RotateMaterial(sofaRenderer, Vector2.right);
            }

            // Updated only on frames that reach this point, so the middle-drag delta is measured
            // from the last such frame.
            lastMousePosition = Input.mousePosition;
            if (Input.GetKey(KeyCode.UpArrow) & permission)
            {
                ScaleTexture(1, sofaPart, sofaRenderer);
            }

            if (Input.GetKey(KeyCode.DownArrow) & permission)
            {
                ScaleTexture(-1, sofaPart, sofaRenderer);
            }
        }
    }

    /// <summary>
    /// Pans with W, A, S and D; opposite keys cancel, and then nothing is sent. The sum is scaled
    /// by 0.1. Without a part it becomes the offset itself. With a part it is subtracted after
    /// multiplying by deltaTime * 2, so W at a deltaTime of 0.02 lowers offset y by 0.004.
    /// </summary>
    private void MoveMaterial(SofaEntry.SofaPart sofaPart, Renderer sofaRenderer)
    {
        Vector2 moveMatrix = Vector2.zero;

        if (Input.GetKey(KeyCode.W))
        {
            moveMatrix += Vector2.up;
        }

        if (Input.GetKey(KeyCode.S))
        {
            moveMatrix += Vector2.down;
        }

        if (Input.GetKey(KeyCode.A))
        {
            moveMatrix += Vector2.left;
        }

        if (Input.GetKey(KeyCode.D))
        {
            moveMatrix += Vector2.right;
        }

        if (moveMatrix != Vector2.zero)
        {
            moveMatrix *= 0.1f;
            SofaController.MoveMaterial(Session.SessionInfo.CurrentSofa, sofaRenderer, sofaPart == null ? new Vector2(moveMatrix.x, moveMatrix.y) : sofaPart.offset + new Vector2(-moveMatrix.x * Time.deltaTime * 2, -moveMatrix.y * Time.deltaTime * 2));
        }
    }

    /// <summary>
    /// Shifts tiling x by shiftValue * deltaTime * 0.4 and grows y by the same proportion, keeping
    /// the x to y ratio. Tiling (2, 4) with a shift of 0.02 becomes (2.02, 4.04). A result below
    /// 0.004 in x is ignored, so tiling x never drops under that value.
    /// </summary>
    private void ScaleTexture(float shiftValue, SofaEntry.SofaPart sofaPart, Renderer sofaRenderer)
    {
        float offset = shiftValue * Time.deltaTime * 0.4f;

        Vector2 newTiling = sofaPart == null ? new Vector2(1 + offset, 1 + offset) : new Vector2(sofaPart.tiling.x + offset, sofaPart.tiling.y + sofaPart.tiling.y * (offset / sofaPart.tiling.x));

        if (newTiling.x < 0.004f) return;

        SofaModelUtil.ScaleMaterial(Session.SessionInfo.CurrentSofa, sofaRenderer, newTiling);
    }
}
