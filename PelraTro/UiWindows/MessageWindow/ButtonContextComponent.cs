/*
 * A single message-window button that shows its label, sizes its width from the context's MinSize
 * and reports clicks through a callback. One click listener is registered in Awake. It reads
 * _onPressButton at click time, so a later SetInfo call replaces the handler without adding
 * another listener.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelraTro.UiWindows.MessageWindow
{
    public class ButtonContextComponent : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI textButton;
        
        [SerializeField]
        private Button button;
        
        private Action<ButtonContextComponent> _onPressButton;
        
        public MessageWindowButtonContext Context { get; private set; }
        
        public void SetInfo(string text, Action<ButtonContextComponent> onPressButton)
        {
            _onPressButton = onPressButton;
            textButton.text = text;
        }

        private void Awake()
        {
            button.onClick.AddListener(() =>
            {
                _onPressButton?.Invoke(this);
            });
        }

        public void SetInfo(MessageWindowButtonContext buttonContext, Action<ButtonContextComponent> onPress)
        {
            SetInfo(buttonContext.TextButton, onPress);
            Context = buttonContext;

            var rectTransform = GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                // Only the width changes; the height from the prefab is kept.
                rectTransform.sizeDelta = new Vector2(buttonContext.MinSize, rectTransform.sizeDelta.y);
            }
        }
    }
}
