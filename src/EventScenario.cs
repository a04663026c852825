/*
 * Keeps a static reference to the most recently awakened instance, readable through the inst
 * property.
 */
using UnityEngine;

public class EventScenario : MonoBehaviour
{
	private static EventScenario	instance_ = null;
	public  static EventScenario inst {get{return instance_;}}



	public EventScenario()
	{
	}

	private void Awake()
	{
		instance_ = this;
	}
	private void Start()
	{
	}
	private void Update()
	{
	}
}
