/*
 * Shows a popup with _popupText while the mouse rests over this object or any of its children.
 * Each FixedUpdate raycasts the UI at the mouse position. On the first hover it fetches the popup
 * window from MenuManager, opening it if needed. It shows the text once the countdown has run out,
 * and hides it whenever the mouse moves or the left button is pressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PopupComponent :  MonoBehaviour
{
        [SerializeField]
        private string _popupText;
        
        [SerializeField]
        private float _popupShowDelay = 0.5f;
        
        /// <summary>
        /// Seconds left before the popup may be shown again; it is reset to _popupShowDelay after
        /// each show or hide.
        /// </summary>
        private float waitingTimer;
        
        private Vector3 _previousMousePosition;

        private UIPopupWindow _popupWindow;

        private bool _isEnableTimer;

        private IEnumerator Start()
        {
                yield return null;
        }

        public void setText(string value)
        {
                _popupText = value;
        }

        private void FixedUpdate()
        {
                // Decrementing stops once the value is below zero, so it stays just under zero
                // until reset.
                if (waitingTimer >= 0)
                {
                        waitingTimer -= Time.fixedDeltaTime;
                }
                _isEnableTimer = IsThisUnderCursor();
                if (_isEnableTimer)
                {
                        if(_popupWindow == null)
                        {
                                // Without a MenuManager the rest of the step is skipped, including
                                // the hide checks.
                                if(MenuManager.Instance == null)
                                {
                                        return;
                                }
                                _popupWindow = MenuManager.Instance.GetWindow(UIWindow.Popup) as UIPopupWindow;
                                if(_popupWindow == null)
                                {
                                        MenuManager.Instance.ShowWindow(UIWindow.Popup);
                                        _popupWindow = MenuManager.Instance.GetWindow(UIWindow.Popup) as UIPopupWindow;
                                }
                        }
                        // With a 0.5 s delay and a 0.02 s fixed step, the text is shown again
                        // about every 25 steps while the cursor stays still.
                        if (waitingTimer <= 0 && _popupWindow != null)
                        {
                                _popupWindow.ShowPopup(_popupText);
                                waitingTimer = _popupShowDelay;
                        }
                }
                // This runs after the show above, so a popup shown in a step where the mouse moved
                // is hidden in that same step; only a still mouse keeps it visible.
                if (_previousMousePosition != Input.mousePosition)
                {
                        _previousMousePosition = Input.mousePosition;
                        HidePopup();
                }
                else if (Input.GetMouseButtonDown(0))
                {
                        HidePopup();
                }
        }

        /// <summary>
        /// Does nothing until the window has been fetched, so the timer is not reset before the
        /// first hover.
        /// </summary>
        private void HidePopup()
        {
                if (_popupWindow != null)
                {
                        _popupWindow.HidePopup();
                        waitingTimer = _popupShowDelay;
                }
        }

        /// <summary>
        /// Raycasts through every raycaster of the current EventSystem at the mouse position and
        /// returns the GameObjects that were hit.
        /// </summary>
        public static List<GameObject> RaycastMouse()
        {
                //Set up the new Pointer Event
                var m_PointerEventData = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
                //Create a list of Raycast Results
                var m_Results = new List<RaycastResult>();

                //Raycast using the Graphics Raycaster and mouse click position
                EventSystem.current.RaycastAll(m_PointerEventData, m_Results);

                var m_Results2 = new List<GameObject>();

                foreach (var res in m_Results)
                {
                        m_Results2.Add(res.gameObject);
                }

                return m_Results2;
        }

        public bool IsThisUnderCursor()
        {
                var objs = RaycastMouse();
                var isEnter = false;

                // GetComponentsInChildren includes this transform, but by default only active
                // children.
                foreach (var t in GetComponentsInChildren<Transform>())
                {
                        if (objs.Contains(t.gameObject))
                        {
                                isEnter = true;
                        }
                }
                return isEnter;
        }
        
}
