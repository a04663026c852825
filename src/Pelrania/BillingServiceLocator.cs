using UnityEngine;

namespace Pelrania
{
    public class BillingServiceLocator
    {
        private static GameObject gameObject = new GameObject("BillingService");
        private static BillingService NullService = gameObject.AddComponent<NullBillingService>();
        private static BillingService Service;

        public static BillingService GetService()
        {
            if (Service == null)
            {
                return NullService;
            }
            return Service;
        }

        public static void Startup()
        {
#if UNITY_IOS
            RegisterService<IOSBillingService>();
#else
            RegisterService<AndroidBillingService>();
#endif
        }

        static void RegisterService<T>()
            where T : BillingService
        {
            Object.Destroy(gameObject.GetComponent<BillingService>());
            Service = gameObject.AddComponent<T>();
        }

        static void UnregisterService()
        {
            Object.Destroy(Service);
            Service = null;
        }
    }
}
