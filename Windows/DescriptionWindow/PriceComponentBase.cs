/*
 * Base for configurator entries that expose a name attribute, a display value and a price change
 * for the sofa they are given, and that notify listeners when they change.
 */
using System;
using PelraTro.SelteVelCore.Data.Entry;
using TMPro;
using UnityEngine;

namespace Windows.DescriptionWindow
{
    public abstract class PriceComponentBase : MonoBehaviour
    {
        [SerializeField] protected string nameAttribute;
        [SerializeField] protected TextMeshProUGUI nameText;
        protected SofaEntry _currentSofa;
        public abstract string GetValueTextString();
        public event Action<PriceComponentBase> onUpdate;

        public string GetNameAttribute()
        {
            return nameAttribute;
        }

        /// <summary>
        /// Subclasses raise onUpdate through this method, because a C# event can only be invoked
        /// inside its declaring class.
        /// </summary>
        protected void SendOnUpdate()
        {
            onUpdate?.Invoke(this);
        }

        public virtual void SetSofa(SofaEntry sofa)
        {
            _currentSofa = sofa;
        }

        public virtual float PriceChange()
        {
            return 0f;
        }

        /// <summary>
        /// Null or empty input gives an empty string. Otherwise it trims, drops CR and LF, then
        /// turns each backslash into a newline, so "a", backslash, "b", CR, LF becomes "a",
        /// newline, "b".
        /// </summary>
        protected string UpdateString(string inString)
        {
            if (string.IsNullOrEmpty(inString))
            {
                return "";
            }

            return inString.Trim().Replace("\r", "").Replace("\n", "").Replace("\\", "\n");
        }
    }
}
