using UnityEngine;

/// <summary>
/// Adds nothing to DialogBase; all behaviour is inherited.
/// </summary>
public class DialogGameRecord : DialogBase
{
}
