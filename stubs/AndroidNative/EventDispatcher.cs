// Stand-in for UnionAssets.FLE's CEvent and EventDispatcher (the native plug-in's event base): listeners by name or id, dispatched at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnionAssets.FLE
{
	public class CEvent
	{
		public CEvent(int id, string name, object data) { this.id = id; this.name = name; this.data = data; }
		public int id { get; private set; }
		public string name { get; private set; }
		public object data { get; private set; }
	}

	public class EventDispatcher : MonoBehaviour, IDispatcher
	{
		// Names are keyed by their hash, as in the plug-in, so a name and its id reach the same listeners.
		readonly Dictionary<int, List<Delegate>> listeners_ = new Dictionary<int, List<Delegate>>();

		void Add(int id, Delegate h)
		{
			List<Delegate> l;
			if (!listeners_.TryGetValue(id, out l)) listeners_[id] = l = new List<Delegate>();
			l.Add(h);
		}
		void Remove(int id, Delegate h)
		{
			List<Delegate> l;
			if (listeners_.TryGetValue(id, out l)) l.Remove(h);
		}
		void Dispatch(int id, string name, object data)
		{
			List<Delegate> l;
			if (!listeners_.TryGetValue(id, out l)) return;
			var e = new CEvent(id, name, data);
			foreach (Delegate h in l.ToArray()) {
				var plain = h as EventHandlerFunction;
				if (plain != null) plain(); else ((DataEventHandlerFunction)h)(e);
			}
		}

		public void addEventListener(string eventName, EventHandlerFunction handler) { Add(eventName.GetHashCode(), handler); }
		public void addEventListener(int eventID, EventHandlerFunction handler) { Add(eventID, handler); }
		public void addEventListener(string eventName, DataEventHandlerFunction handler) { Add(eventName.GetHashCode(), handler); }
		public void addEventListener(int eventID, DataEventHandlerFunction handler) { Add(eventID, handler); }
		public void removeEventListener(string eventName, EventHandlerFunction handler) { Remove(eventName.GetHashCode(), handler); }
		public void removeEventListener(int eventID, EventHandlerFunction handler) { Remove(eventID, handler); }
		public void removeEventListener(string eventName, DataEventHandlerFunction handler) { Remove(eventName.GetHashCode(), handler); }
		public void removeEventListener(int eventID, DataEventHandlerFunction handler) { Remove(eventID, handler); }
		public void dispatchEvent(int eventID) { Dispatch(eventID, string.Empty, null); }
		public void dispatchEvent(int eventID, object data) { Dispatch(eventID, string.Empty, data); }
		public void dispatchEvent(string eventName) { Dispatch(eventName.GetHashCode(), eventName, null); }
		public void dispatchEvent(string eventName, object data) { Dispatch(eventName.GetHashCode(), eventName, data); }
		public void dispatch(int eventID) { dispatchEvent(eventID); }
		public void dispatch(int eventID, object data) { dispatchEvent(eventID, data); }
		public void dispatch(string eventName) { dispatchEvent(eventName); }
		public void dispatch(string eventName, object data) { dispatchEvent(eventName, data); }
		public void clearEvents() { listeners_.Clear(); }
	}
}
