// Stand-in for UnityEngine.Events: UnityAction<T> and UnityEvent<T> (a listener list, invoked in order).
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners_ = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { listeners_.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners_.ToArray()) a(arg0); }
	}
}
