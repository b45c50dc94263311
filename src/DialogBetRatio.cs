/*
 * Adds nothing to the base dialog's show and hide behaviour.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DialogBetRatio : DialogBase {
}
