/*
 * Holds only two inspector debug settings, a flag and a frame rate.
 */
using System;
using TMPro;
using UnityEngine;

public class SetFpsInEditor : MonoBehaviour
{
    [Header("Debug")] 
    [SerializeField] private bool isDebug;
    [SerializeField] [Range(5, 120)] private int debugFps = 30;
}
