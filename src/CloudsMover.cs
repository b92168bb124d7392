/*
 * Each frame scrolls every child cloud left, faster for clouds with a larger y scale, and wraps
 * any cloud past local x -60 back to x 22.
 */
using UnityEngine;

public class CloudsMover : MonoBehaviour
{
	void Update()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform cloud = transform.GetChild(i);
			cloud.Translate(new Vector3(-cloud.localScale.y, 0,0) * Time.deltaTime/5);

			if (cloud.localPosition.x < -60)
			{
				cloud.localPosition = new Vector3(22, cloud.localPosition.y, 0);
			}
		}
	}
}
