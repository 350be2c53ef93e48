/*
 * Component with no members or behavior of its own.
 */
using UnityEngine;

namespace FrontShadow
{
    public class UiFrontShadow : MonoBehaviour
    {
    }
}
