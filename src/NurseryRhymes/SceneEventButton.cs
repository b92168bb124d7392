/*
 * Forwards a MultiTouchButton click to a UnityEvent assigned in the Inspector.
 */
namespace NurseryRhymes
{
	public class SceneEventButton : MultiTouchButton
	{
		public UnityEngine.Events.UnityEvent onClicked;

		protected override void OnClicked()
		{
			onClicked.Invoke();
		}
	}
}
