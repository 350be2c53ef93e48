using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FileExtension.sdk.Tools.PlatformTools
{
    // For this to function as expected, move the navigation for all your elements (e.g. Buttons, TMP_Inputfields)
    // and set the explicit navigation in all four directions (up, down, left, right)
    // Then place this script on a GameObject in your scene which has an EventSystem component attached.
    public class TabBehaviour : MonoBehaviour
    {

        private EventSystem system;

        private void Start()
        {
            system = EventSystem.current;
        }

        private void Update()
        {
            // With nothing selected, Tab does nothing.
            if (system.currentSelectedGameObject == null)
            {
                
                return;
            }
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                Selectable next = null;
                var current = system.currentSelectedGameObject.GetComponent<Selectable>();


                // A selected object without a Selectable is ignored.
                if (current == null) return;

                bool isShiftKeyDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                if (isShiftKeyDown)
                    next = current.FindSelectableOnUp();
                else
                    next = current.FindSelectableOnDown();

                // No neighbour in that direction, so wrap to the far end of the chain.
                if (next == null)
                {
                    next = current;
                    if (!isShiftKeyDown)
                    {
                        Selectable temp;
                        // Walks up to the first element; if the up links form a cycle this loop
                        // never exits.
                        while ((temp = next.FindSelectableOnUp()) != null)
                        {
                            next = temp;
                        }
                    }
                    else
                    {
                        Selectable temp;
                        // Shift+Tab wraps the other way, down to the last element.
                        while ((temp = next.FindSelectableOnDown()) != null)
                        {
                            next = temp;
                        }
                    }
                }

                TMP_InputField inputfield = next.GetComponent<TMP_InputField>();
                if (inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));
                //if it's an input field, also set the text caret

                system.SetSelectedGameObject(next.gameObject);
            }
        }
    }
}
