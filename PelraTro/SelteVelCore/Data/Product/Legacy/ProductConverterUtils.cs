/*
 * Extension methods that convert Unity Vector2 and Vector3 to and from their DTO forms, component
 * by component.
 */
using UnityEngine;

namespace PelraTro.SelteVelCore.Data.Product.Legacy
{
    public static class ProductConverterUtils
    {
        public static Vector2 ToVector2(this Ru.Seltevel.Data.V2.Vector2Dto dto)
        {
            return new Vector2(dto.X, dto.Y);
        }

        /// <summary>
        /// Shares the name ToVector2 with the method above; the receiver type sets the direction,
        /// so a DTO becomes a Vector2 and a Vector2 becomes a DTO.
        /// </summary>
        public static Ru.Seltevel.Data.V2.Vector2Dto ToVector2(this Vector2 vector2)
        {
            return new Ru.Seltevel.Data.V2.Vector2Dto
            {
                X = vector2.x,
                Y = vector2.y,
            };
        }

        public static Vector3 ToVector3(this Ru.Seltevel.Data.V2.Vector3Dto dto)
        {
            return new Vector3(dto.X, dto.Y, dto.Z);
        }

        public static Ru.Seltevel.Data.V2.Vector3Dto ToVector3(this Vector3 vector3)
        {
            return new Ru.Seltevel.Data.V2.Vector3Dto
            {
                X = vector3.x,
                Y = vector3.y,
                Z = vector3.z,
            };
        }
    }
}
