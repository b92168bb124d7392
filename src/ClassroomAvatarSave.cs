using UnityEngine;

/// <summary>
/// A lazily created process-wide holder for classroom entry state. It is not thread-safe, and
/// values last only for the session.
/// </summary>
public class ClassroomAvatarSave
{
	#region Variables
	
	public static ClassroomAvatarSave Instance {
		get {
			if (instance == null) {
				instance = new ClassroomAvatarSave ();
			}
			return instance;
		}

	}
	private static ClassroomAvatarSave instance;

	public bool isCalterelBus;
	public bool isSpectatorMode; //if true this means that we are entering from the Class Room Spectator Mode scene, thus it disable all the clicking interactions
	public int levelToLoad;
	public int previousLevel;

	#endregion
}
