/*
 * Shows a message window built from a MessageWindowContext. ShowWindow activates the window and
 * sets or hides the message text. It destroys the buttons made by the last call, clones the hidden
 * button prefab once per button context, and then applies the width. Every clone routes its click
 * to OnButtonPress, which may hide the window and then runs that button's callback.
 */
using System;
using System.Collections.Generic;
using PelraTro.UiWindows.AuthorizationWindow;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using TMPro;
using UnityEngine;

namespace PelraTro.UiWindows.MessageWindow
{
    public class MessageWindowScene : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI messageText;

        [SerializeField]
        private ButtonContextComponent buttonPrefab;
        
        [SerializeField]
        private Transform buttonsContainer;

        [SerializeField]
        private RectTransform windowRect;

        private List<ButtonContextComponent> _buttons = new List<ButtonContextComponent>();

        /// <summary>
        /// The first SetWidth call captures the designed width, so a window shown without
        /// MinWindowWidth returns to it after an override.
        /// </summary>
        private float? defaultWidth;

        private Action _onPressCancelButton;
        private Action _onPressOkButton;

        private void Awake()
        {
            messageText.text = "";
        }

        public void SetMessage(string message)
        {
            ShowWindow(new MessageWindowContext()
            {
                Message = message
            });
        }

        public void ShowWindow(MessageWindowContext messageWindowContext)
        {
            if (messageWindowContext == null)
            {
                // A null context leaves the window as it was.
                return;
            }
            
            gameObject.Show();
            // The prefab serves only as the template and stays hidden; each clone is shown
            // explicitly below.
            buttonPrefab.Hide();

            // An empty or null message deactivates the text object, so only the buttons remain.
            messageText.gameObject.SetActive(!string.IsNullOrEmpty(messageWindowContext.Message));
            messageText.text = messageWindowContext.Message;

            // Old buttons must go before new ones are added, or buttons from earlier calls would
            // pile up.
            RemoveOldButton();
            
            if (messageWindowContext.ButtonContexts != null)
            {
                foreach (var button in messageWindowContext.ButtonContexts)
                {
                    var instance = Instantiate(buttonPrefab, buttonsContainer);
                    instance.SetInfo(button, OnButtonPress);
                    instance.Show();
                    _buttons.Add(instance);
                }
            }

            SetWidth(messageWindowContext);
        }

        private void SetWidth(MessageWindowContext messageWindowContext)
        {
            if (defaultWidth.HasValue == false)
            {
                defaultWidth = windowRect.sizeDelta.x;
            }

            if (messageWindowContext.MinWindowWidth.HasValue)
            {
                windowRect.sizeDelta = new Vector2(messageWindowContext.MinWindowWidth.Value, windowRect.sizeDelta.y);
            }
            else
            {
                windowRect.sizeDelta = new Vector2(defaultWidth.Value, windowRect.sizeDelta.y);
            }
        }

        private void OnButtonPress(ButtonContextComponent buttonContext)
        {
            // Hiding happens before the callback runs, so a callback that shows the window again
            // leaves it visible.
            if (buttonContext.Context.IsCloseWindowAfterPress)
            {
                HideWindow();
            }
            
            buttonContext.Context.OnPressButton?.Invoke(this, buttonContext);
        }

        public void HideWindow()
        {
            gameObject.Hide();
        }

        public void UploadWindow()
        {
        }

        private void RemoveOldButton()
        {
            foreach (var button in _buttons)
            {
                // DestroyImmediate removes the old buttons at once instead of at the end of the
                // frame.
                DestroyImmediate(button.gameObject);
            }
            
            _buttons.Clear();
        }

        /// <summary>
        /// Serializable loader-field type for this scene, so it can be set in the inspector.
        /// </summary>
        [Serializable]
        public class MessageWindowSceneLoaderField : SceneLoaderField<MessageWindowScene>
        {
        }
    }
}
