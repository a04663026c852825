/*
 * Process-wide analytics entry point. The static constructor builds the single instance, which
 * wires in the Android backend, starts tracking and sends a header-prefixed START view. The static
 * SendView and SendViewWithHeader log the name and forward it to that backend. They return
 * silently when the instance or backend is missing.
 */
using solritor;
using UnityEngine;

namespace Pelrania {
    //　アナリティクスマネージャー
    public class AnalyticsManager {

        private static AnalyticsManager instance_;
        private        AnalyticsBase    analytics_;

        ////////
        // コンストラクタ
        private AnalyticsManager() {
            analytics_ = null;

            analytics_ = new AnalyticsAndroid();
            StartTracking();
        }

        // スタティック
        static AnalyticsManager() {
            // Runs once, before the first access to any static member, so the first SendView or
            // SendViewWithHeader call also triggers the tracking start and the START send.
            instance_ = new AnalyticsManager();
        }

        // 計測スタート
        private void StartTracking() {
            // Backend presence is checked before any call reaches it.
            if (analytics_ == null) {
                return;
            }
            solritor.Debug.Print( ("AnalyticsManager.StartTracking") );
            analytics_.StartTracking();
            // The header-prefixed START view is sent right after tracking starts (instance_ is not set yet).
            analytics_.SendViewWithHeader("START");
        }

        // ヘッダつきでトラッキング
        public static void SendViewWithHeader(string _sendView) {

            if ( instance_ == null ) {
                return;
            }
            if ( instance_.analytics_ == null ) {
                return;
            }
            solritor.Debug.Print(("AnalyticsManager.SendViewWithHeader: " + _sendView));
            // Goes through the backend's header-prefixed send, so the platform header is added
            // there, not here.
            instance_.analytics_.SendViewWithHeader( _sendView );
        }
        // トラッキング
        public static void SendView(string _sendView) {

            if (instance_ == null) {
                return;
            }
            if (instance_.analytics_ == null) {
                return;
            }
            solritor.Debug.Print(("AnalyticsManager.SendView: " + _sendView));
            // Sent without a header; a null or empty name reaches the backend as-is.
            instance_.analytics_.SendView(_sendView);
        }
    }
}
