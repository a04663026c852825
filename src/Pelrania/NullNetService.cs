namespace Pelrania
{
    using UnityEngine;

    /// <summary>
    /// Null obj pattern NetService - exists so that LastUpdateTime, refresh time, etc
    /// will at least be valid, but no web requests will take place.
    /// 通信することを期待していたのに、できなかったとき用は、メッセージだけ送ってあとはプレイヤーに任せる。
    /// </summary>
    public class NullNetService : NetService
    {
        public NullNetService()
        {
            // The validation callback is process-wide; every service constructor assigns the same
            // one.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = TrustAllCertificatePolicy.ServerCertificateValidation;
            UrlBase = DefaultUrlBase;
        }

        /// <summary>
        /// 通信しようとしたら愚痴る
        /// </summary>
        /// <param name="request"></param>
        public override void SendRequest(NetRequest request)
        {
            // The request is never executed, so no wait dialog opens and nothing is queued.
            solritor.Debug.Print("NETWORK: <color=red>通信しようとしたけど、ネットサービスが登録されていない。</color>");
        }

        /// <summary>
        /// 後処理も愚痴るのだ
        /// </summary>
        /// <param name="request"></param>
        public override void FinalizeRequest(NetRequest request)
        {
            solritor.Debug.Print("NETWORK: <color=red>通信しようとしたけど、ネットサービスが登録されていない。</color>");
        }
    }
}
