/*
 * Serializable list of target platforms, including the editor and WebGL.
 */
using System;

namespace SDK.Tools
{
    [Serializable]
    public enum Platfrom
    {
        editor,
        android,
        iOS,
        windows,
        linux,
        mac,
        webGL
    }
}
