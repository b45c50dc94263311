/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;
using DG.Tweening;
using Ease = DG.Tweening.Ease;

public class GUISlotMachine : MonoBehaviour 
{
}
