// Stand-in for FullInspector (the inspector/serializer plug-in): only the behaviour base and the inspector attribute.
using System;
using UnityEngine;

namespace FullInspector
{
	// Its Awake is where the plug-in restores serialized state; the game's data comes from code, so there is nothing to restore.
	public class BaseBehavior : MonoBehaviour
	{
		protected virtual void Awake() { }
	}

	// Shows a member in the inspector; no effect at run time.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class ShowInInspectorAttribute : Attribute { }
}
