/*
 * Holds one command name together with its SmartFoxServer data object. SetMessage replaces both at
 * once; the properties only read them.
 */
using UnityEngine;

public class LastMessage {
	private Sfs2X.Entities.Data.ISFSObject messageObj;
	private string command;
	public Sfs2X.Entities.Data.ISFSObject MessageObj {
		get {
			return messageObj;
		}
	}
	public string Command {
		get {
			return command;
		}
	}
	public void SetMessage(string _commmand, Sfs2X.Entities.Data.ISFSObject _messageObj) {
		command = _commmand;
		messageObj = _messageObj;
	}
}
