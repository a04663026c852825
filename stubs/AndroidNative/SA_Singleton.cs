// Stand-in for the native plug-in's SA_Singleton: one instance per type on its own GameObject; native answers arrive on a later frame.
using System;
using System.Collections.Generic;
using UnionAssets.FLE;
using UnityEngine;

public abstract class SA_Singleton<T> : EventDispatcher where T : MonoBehaviour
{
	static T instance_;

	public static T instance
	{
		get {
			if (instance_ == null) instance_ = new GameObject(typeof(T).Name).AddComponent<T>();
			return instance_;
		}
	}

	readonly Queue<Action> answers_ = new Queue<Action>();

	// The native side answers through a message after the call returns; here the answer runs in the next Update.
	protected void Answer(Action answer) { answers_.Enqueue(answer); }
	protected void Answer(string eventName, object data) { Answer(() => dispatch(eventName, data)); }

	protected void Update()
	{
		for (int n = answers_.Count; n > 0; n--) answers_.Dequeue()();
	}
}
