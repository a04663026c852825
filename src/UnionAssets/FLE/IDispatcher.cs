namespace UnionAssets.FLE
{
    /// <summary>
    /// Listeners are keyed either by string name or by integer ID, each with a plain and a
    /// data-carrying handler form.
    /// </summary>
    public interface IDispatcher 
    {
		/// <summary>
		/// Add a new event listener.
		/// </summary>
		/// <param name="eventName" cref="System.String">
		/// Listener name.
		/// </param>
		/// <param name="handler" cref="UnionAssets.FLE.EventHandlerFunction">
		/// Listener handler.
		/// </param>
		void addEventListener (string eventName, EventHandlerFunction handler);



		/// <summary>
		/// Add a new event listener.
		/// </summary>
		/// <param name="eventID" cref="System.Int32">
		/// Listener ID.
		/// </param>
		/// <param name="handler" cref="UnionAssets.FLE.EventHandlerFunction">
		/// Listener handler.
		/// </param>
		void addEventListener (int eventID, EventHandlerFunction handler);

		/// <summary>
		/// Add a new event listener.
		/// </summary>
		/// <param name="eventName" cref="System.String">
		/// Listener name.
		/// </param>
		/// <param name="handler" cref="UnionAssets.FLE.DataEventHandlerFunction">
		/// Data listener handler.
		/// </param>
		void addEventListener (string eventName, DataEventHandlerFunction handler);

		/// <summary>
		/// Add a new event listener.
		/// </summary>
		/// <param name="eventID" cref="System.Int32">
		/// Listener ID.
		/// </param>
		/// <param name="handler" cref="UnionAssets.FLE.DataEventHandlerFunction">
		/// Data listener handler.
		/// </param>
		void addEventListener (int eventID, DataEventHandlerFunction handler);	

		/// <summary>
		/// Remove a event listener.
		/// </summary>
		/// <param name="eventName" cref="System.String">
		/// Listener name.
		/// </param>
		/// <param name="handler" cref="UnionAssets.FLE.EventHandlerFunction">
		/// Listener handler.
		/// </param>
		void removeEventListener (string eventName, EventHandlerFunction handler);

		/// <summary>
		/// Remove a event listener.
		/// </summary>
		/// <param name="eventID" cref="System.Int32">
		/// Listener ID.
		/// </param>
		/// <param name="handler" cref="UnionAssets.FLE.EventHandlerFunction">
		/// Listener handler.
		/// </param>
		void removeEventListener (int eventID, EventHandlerFunction handler);


		/// <summary>
		/// Remove a event listener.
		/// </summary>
		/// <param name="eventName" cref="System.String">
		/// Listener name.
		/// </param>
		/// <param name="handler" cref="UnionAssets.FLE.DataEventHandlerFunction">
		/// Listener handler.
		/// </param>
		void removeEventListener (string eventName, DataEventHandlerFunction handler);

		/// <summary>
		/// Remove a event listener.
		/// </summary>
		/// <param name="eventID" cref="System.Int32">
		/// Listener ID.
		/// </param>
		/// <param name="handler" cref="UnionAssets.FLE.DataEventHandlerFunction">
		/// Listener handler.
		/// </param>
		void removeEventListener (int eventID, DataEventHandlerFunction handler);



		/// <summary>
		/// Dispatch target event
		/// </summary>
		/// <param name="eventID" cref="System.Int32">
		/// Event ID.
		/// </param>
		void dispatchEvent (int eventID);


		/// <summary>
		/// Dispatch target event
		/// </summary>
		/// <param name="eventID" cref="System.Int32">
		/// Event ID.
		/// </param>
		/// <param name="data" cref="System.Object">
		/// Data object.
		/// </param>
		void dispatchEvent (int eventID, object data);


		/// <summary>
		/// Dispatch target event
		/// </summary>
		/// <param name="eventName" cref="System.String">
		/// Event Name.
		/// </param>
		void dispatchEvent (string eventName);


		/// <summary>
		/// Dispatch target event
		/// </summary>
		/// <param name="eventName" cref="System.String">
		/// Event Name.
		/// </param>
		/// <param name="data" cref="System.Object">
		/// Data object.
		/// </param>
		void dispatchEvent (string eventName, object data);


		/// <summary>
		/// Dispatch target event
		/// </summary>
		/// <param name="eventID" cref="System.Int32">
		/// Event ID.
		/// </param>
		void dispatch (int eventID);
		
		
		/// <summary>
		/// Dispatch target event
		/// </summary>
		/// <param name="eventID" cref="System.Int32">
		/// Event ID.
		/// </param>
		/// <param name="data" cref="System.Object">
		/// Data object.
		/// </param>
		void dispatch (int eventID, object data);
		
		
		/// <summary>
		/// Dispatch target event
		/// </summary>
		/// <param name="eventName" cref="System.String">
		/// Event Name.
		/// </param>
		void dispatch (string eventName);
		
		
		/// <summary>
		/// Dispatch target event
		/// </summary>
		/// <param name="eventName" cref="System.String">
		/// Event Name.
		/// </param>
		/// <param name="data" cref="System.Object">
		/// Data object.
		/// </param>
		void dispatch (string eventName, object data);


		/// <summary>
		/// Delete the all children events.
		/// </summary>
		void clearEvents();
    }
}
