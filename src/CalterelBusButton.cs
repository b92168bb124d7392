/*
 * An EventTrigger subclass that adds no members of its own.
 */
using UnityEngine.EventSystems;

public class CalterelBusButton : EventTrigger
{
}
