/*
 * Marker component; SecretUIManager activates or deactivates every object that carries it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SecretUI : MonoBehaviour
{


}
