/*
 * Android analytics backend that forwards tracking start and view sends to the
 * AndroidGoogleAnalytics singleton. Every call returns early when that singleton is absent. It
 * also supplies the Android-specific header that the base class prefixes to names.
 */
using solritor;
using UnityEngine;

/////////////////////////
//　アナリティクス解析
//
namespace Pelrania {
    public class AnalyticsAndroid : AnalyticsBase {
        public AnalyticsAndroid() : base() {
        }

        public override string header {
            get {
                // Yields "PELRANIA-ANDROID " with a trailing space, so sent names read like
                // "PELRANIA-ANDROID START".
                return BASE_HEADER + "-ANDROID ";
            }
        }

        // 計測スタート
        public override void StartTracking() {
            if (SA_Singleton<AndroidGoogleAnalytics>.instance == null) {
                return;
            }
            SA_Singleton<AndroidGoogleAnalytics>.instance.StartTracking();
        }

        // 送信
        public override void SendView(string _sendView) {
            if (SA_Singleton<AndroidGoogleAnalytics>.instance == null) {
                return;
            }
            // A null or empty name falls back to the parameterless SendView overload instead of
            // sending an empty string.
            if (!string.IsNullOrEmpty(_sendView)) {
                SA_Singleton<AndroidGoogleAnalytics>.instance.SendView(_sendView);
            }
            else {
                SA_Singleton<AndroidGoogleAnalytics>.instance.SendView();
            }
        }
    }
}
