/*
 * Slides the inflation transform along this object's Spline from the last node back to the first
 * over the given duration, and shows it only while Animate runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimateInflation : MonoBehaviour
{
	public Transform inflation;

	Spline _spline;

	void Start()
	{
		_spline = GetComponent<Spline>();
		inflation.gameObject.SetActive(false);
	}

	public IEnumerator Animate(float p_duration)
	{
		inflation.gameObject.SetActive(true);

		float count = 1F;
		while (count > 0F)
		{
			count -= Time.deltaTime / p_duration;
			if (count < 0F)
			{
				count = 0F;
			}

			// As count goes from 1 to 0, the spline position goes from nodes − 1 to 0. With 5
			// nodes, a count of 0.5 gives position 2.
			inflation.localPosition = _spline.GetLocationAlongSpline(count * (_spline.nodes.Count - 1));

			yield return Yielders.EndOfFrame;
		}

		inflation.localPosition = _spline.GetLocationAlongSpline(0F);

		inflation.gameObject.SetActive(false);
	}
}
