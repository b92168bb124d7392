/*
 * Each entry to the state adds paramaterValue to the integer parameter paramaterName; for example,
 * 2 plus 3 gives 5.
 */
using UnityEngine;

public class SetValue : StateMachineBehaviour {

	public string paramaterName;
	public int paramaterValue;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		int value = animator.GetInteger(paramaterName);
		animator.SetInteger(paramaterName, value + paramaterValue);
	}
}
