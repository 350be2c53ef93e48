/*
 * Flags naming UI elements. Each member is its own bit, so members combine: ButtonBack |
 * ButtonExit equals 4 + 16 = 20.
 */
using System;

namespace DefaultNamespace.Controllers
{
    [Flags]
    public enum UiElementsEnum
    {
        None = 0,
        SearchInput = 1 << 0,
        SubButtonsBlock = 1 << 1,
        ButtonBack = 1 << 2,
        TabsButtons = 1 << 3,
        ButtonExit = 1 << 4,
        SofaInfo = 1 << 5,
        OptionsButton = 1 << 6,
    }
}
