/*
 * Serializable cart line holding an id and a quantity; SessionInfoMobile stores these in
 * per-project cart files.
 */
using System;

namespace PelraTro.UiCartListWindow.CartListWindow
{
    [Serializable]
    public class CartEntry
    {
        public int id;
        public float quantity;
    }
}
