/*
 * Sweeps the wire material's _Mask float from -1 up to 1 over the given duration, one step per
 * frame, and ends exactly at 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimateWire : MonoBehaviour
{
	public Renderer wireRenderer;
	
	public IEnumerator Animate(float p_duration)
	{
		float count = -1F;
		while (count < 1F)
		{
			count += Time.deltaTime / p_duration;
			if (count > 1F)
			{
				count = 1F;
			}

			wireRenderer.material.SetFloat("_Mask", count);

			yield return Yielders.EndOfFrame;
		}

		wireRenderer.material.SetFloat("_Mask", 1F);
	}
}
