/*
 * Plays the rabbit hop sound through the shared sound manager when PlaySound is called.
 */
using UnityEngine;

public class PlayRabbitSound : MonoBehaviour
{
	public void PlaySound()
	{
		SoundManager.Instance.PlaySound("SFXAudio/RabbitHop");
	}
}
