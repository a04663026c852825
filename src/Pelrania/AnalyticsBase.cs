/*
 * Shared base for platform analytics backends: subclasses implement start and send, and the
 * header-prefixed send joins the overridable header with the name.
 */
using UnityEngine;

namespace Pelrania {
    public abstract class AnalyticsBase {
        protected readonly string BASE_HEADER      = "PELRANIA";

        // ヘッダ 機種毎にオーバーライドする
        public virtual string header {
            get {
                return BASE_HEADER + " ";
            }
        }

        // 計測スタート
        public abstract void StartTracking();

        // 送信
        public abstract void SendView(string _sendView);

        // ヘッダつき送信
        public virtual void SendViewWithHeader(string _sendView) {
            // header is virtual, so an overriding backend's header is used, e.g. "PELRANIA " +
            // "START" with the base one.
            SendView(header + _sendView);
        }
    }
}
