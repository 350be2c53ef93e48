/*
 * Hides and locks the cursor while a pointer drag is in progress and restores it when the drag
 * ends. Awake fetches the EventTrigger on go, and Start registers the begin, drag and end handlers
 * with it. Drags on that object then reach the same methods as drags on this one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AdViewController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private EventTrigger trigger;

    public Transform go;

    private bool isDragging;

    private void Awake()
    {
        // go must carry an EventTrigger, because Start uses this reference without a null check.
        trigger = go.GetComponent<EventTrigger>();
        isDragging = false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Locking pins the pointer to the centre of the view while it is hidden; OnEndDrag undoes
        // both settings.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        isDragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        isDragging = false;
    }

    private void Update()
    {
    }

    private void Start()
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();

        entry.eventID = EventTriggerType.BeginDrag;
        entry.callback.AddListener((data) => { OnBeginDrag((PointerEventData)data); });

        EventTrigger.Entry entry1 = new EventTrigger.Entry();
        entry1.eventID = EventTriggerType.Drag;
        entry1.callback.AddListener((data) => { OnDrag((PointerEventData)data); });

        EventTrigger.Entry entry2 = new EventTrigger.Entry();
        entry2.eventID = EventTriggerType.EndDrag;
        entry2.callback.AddListener((data) => { OnEndDrag((PointerEventData)data); });

        EventTrigger.Entry entry3 = new EventTrigger.Entry();
        entry3.eventID = EventTriggerType.InitializePotentialDrag;

        trigger.triggers.Add(entry);
        trigger.triggers.Add(entry1);
        trigger.triggers.Add(entry2);
    }
}
