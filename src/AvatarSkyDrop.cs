/*
 * Component whose Start and Update are empty, so adding it has no effect.
 */
using UnityEngine;
using Spine.Unity;

public class AvatarSkyDrop : MonoBehaviour
{
	void Start ()
	{
	
	}

	void Update ()
	{
	
	}
}
