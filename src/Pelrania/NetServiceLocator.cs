namespace Pelrania
{
    using UnityEngine;

    /// <summary>
    /// ネットワークサービスを提供するサービスロケータークラス。
    /// </summary>
    public class NetServiceLocator
    {
        /// <summary>
        /// ネットワーク状況
        /// </summary>
        public static NetworkReachability NetReachability
        {
            get;
            protected set;
        }

        /// <summary>
        /// ネットワークサービスを保持しているインスタンス。
        /// </summary>
        private static NetService Service;

        /// <summary>
        /// NetService　のインスタンスを保持するゲームオブジェクト。
        /// </summary>
        private static GameObject gameObject;

        /// <summary>
        /// デフォルトのサービスクラス。
        /// </summary>
        private static NetService NullService;

        /// <summary>
        /// 実際のサービスを取得する。
        /// </summary>
        /// <returns></returns>
        public static NetService GetService()
        {
            if (Service == null) return NullService;
            else return Service;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NetServiceLocator()
        {
        }

        /// <summary>
        /// スタティックコンストラクタ
        /// サービスロケータークラスのスタティックコンストラクタ。
        /// サービスゲームオブジェクトを初期化を行う。
        /// </summary>
        static NetServiceLocator()
        {
            // Runs on first use of any static member, so GetService works before Startup and
            // returns the NullNetService until a real service is registered.
            gameObject = new GameObject("NetService");
            NullService = gameObject.AddComponent<NullNetService>();
            NetReachability = NetworkReachability.NotReachable;
        }

        /// <summary>
        /// Startメソッド？
        /// </summary>
        private void Start()
        {
        }

        /// <summary>
        /// ネットワークサービスを起動する。
        /// </summary>
        public static void Startup()
        {
            UpdateNetReachability();
            if (NetReachability == NetworkReachability.NotReachable)
            {
                solritor.Debug.Print("Not connected to any network!");
            }
            else
            {
                // When offline at startup no service is registered, and requests only log through
                // NullNetService.
                RegisterService<ReleaseNetService>();
            }
        }

        /// <summary>
        /// サービスとして登録する。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static void RegisterService<T>() where T : NetService
        {
            // Object.Destroy takes effect at the end of the frame. Only the previously registered
            // service is destroyed; the NullNetService is kept as the fallback.
            if (Service != null) UnityEngine.Object.Destroy(Service);
            Service = gameObject.AddComponent<T>();
        }

        /// <summary>
        /// サービスの登録を解除する
        /// </summary>
        public static void UnregisterService()
        {
            // After this, GetService falls back to NullService.
            UnityEngine.Object.Destroy(Service);
            Service = null;
        }

        /// <summary>
        /// 現在のサービスの状態を更新する。
        /// </summary>
        public static void UpdateNetReachability()
        {
            NetReachability = Application.internetReachability;
        }
    }
}
