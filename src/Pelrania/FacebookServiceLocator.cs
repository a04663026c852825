/*
 * Hands out the active Facebook service. While none is registered it falls back to a
 * NullFacebookService that static initialization adds to a shared "FacebookService" object.
 * Startup replaces the component on that object with a DefaultFacebookService and runs its Init.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Pelrania
{
	public class FacebookServiceLocator
	{
		static FacebookService Service;
		static GameObject gameObject = new GameObject("FacebookService");
		static FacebookService NullService = gameObject.AddComponent<NullFacebookService>();

		public FacebookServiceLocator()
		{
			
		}

		public static FacebookService GetService()
		{
			return (Service != null) ? Service : NullService;
		}

		private static void RegisterService<T>() where T : FacebookService
		{
			// The existing service component is removed from the shared object before the new one
			// is added.
			Object.Destroy(gameObject.GetComponent<FacebookService>());
			Service = gameObject.AddComponent<T>();
		}

		private static void UnregisterService()
		{
			Object.Destroy(Service);
			Service = null;
		}

		public static void Startup()
		{
			RegisterService<DefaultFacebookService>();
			Service.Init();
		}
	}
}
