/*
 * An action record: a string whose first character is its command, plus an elapsed-time value set
 * at construction.
 */
using UnityEngine;


public class MyAction {
	private string actionString;
	private int timePassed;
	public MyAction(string _actionString, int _timePassed) {
		actionString = _actionString;
		timePassed = _timePassed;
	}
	public string ActionString {
		get { 
			return actionString; 
		}
	}
	public int TimePassed {
		get {
			return timePassed;
		}
	}
	/// <summary>
	/// First character of the action string, or an empty string for null or empty input.
	/// </summary>
	public string GetCommand() {
		if (string.IsNullOrEmpty(actionString) == false) {
			return actionString.Substring(0, 1);
		}
		return string.Empty;
	}
}
