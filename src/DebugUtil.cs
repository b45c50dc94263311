/*
 * Forwards messages to Unity's console unless the static enableLogging switch is off.
 */
using UnityEngine;

public static class DebugUtil 
{
	private static bool enableLogging = true;

	public static void Log(string message) 
	{

		if(enableLogging){
			Debug.Log(message);
		}
	}

}
