/*
 * Serializable trio of flags, one for each axis: x, y and z.
 */
using System;

namespace SDK.Tools.Extensions
{
    [Serializable]
    public struct Vector3Boolean
    {
        public bool x;
        public bool y;
        public bool z;
    }
}
