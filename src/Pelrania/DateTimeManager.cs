/*
 * Keeps a clock corrected to server time, through a single component instance that every static
 * method reaches. A server-time request stores the server time together with the device time at
 * receipt. GetNowDateTime adds to the server time the device time that has passed between that
 * receipt and the last SetupNowDateTime call, so callers must call SetupNowDateTime to move the
 * clock forward. Play start and stamp-send times are recorded on this same clock, and stamp
 * sending is then locked for 15 seconds. Each server-time response also starts, at most once at a
 * time, a coroutine that sends a check-in after the next UTC day boundary and then reschedules
 * itself.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Pelrania
{
    public class DateTimeManager : MonoBehaviour
    {
        /// サーバーから取得したUTC時間 - UTCとしてDateTime化されている
        private DateTime timestampUtc;

        /// サーバーから取得した時間
        private DateTime timestamp;

        /// サーバーから取得した時間を受信した時点のクライアントの時間
        private DateTime timestampNow;

        /// 現在時刻
        private DateTime nowDate_;

        /// プレイ開始時の時刻
        private DateTime startPlayDate_;

        /// スタンプ送信時の時刻
        private DateTime sendStampDate_;

        /// チェックインの予約状態
        private bool checkinScheduled;

        /// 今日のチェックインを消化したかどうか
        private bool checkinDone;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy; every static method checks it first and falls
        /// back to the device clock, false or a zero value when it is null.
        /// </summary>
        private static DateTimeManager instance_ = null;    ///< インスタンス.
        /// <summary>
        /// A zero-tick date used as the "not set" marker; the Is...Valid checks compare fields
        /// against it.
        /// </summary>
        private static DateTime InvalidDate = new DateTime(0);

        void Awake() {
            instance_ = this;
            Init();
        }

        void OnDestroy(){
            Term();
            instance_ = null;
        }

        private void OnApplicationFocus(bool focusStatus)
        {
            // Fetches server time again whenever the app regains focus, so the base point is
            // renewed after time spent in the background.
            if (focusStatus)
            {
                SendGetTimeRequest();
            }
        }

        /// 初期化
        private void Init()
        {
            timestampUtc = InvalidDate.ToUniversalTime();
            timestamp = InvalidDate;
            timestampNow = InvalidDate;
            nowDate_ = InvalidDate;
            startPlayDate_ = InvalidDate;
            sendStampDate_ = InvalidDate;
        }

        /// 破棄
        private void Term()
        {
        }

        /// サーバー時刻を持っているかどうか
        private static bool IsValid()
        {
            if (instance_ == null)
            {
                return false;
            }

            // Only timestamp is checked, because the response callback sets timestampUtc,
            // timestamp and timestampNow together.
            return (instance_.timestamp != InvalidDate);
        }

        /// 現在の時刻を取得し、保管
        public static void SetupNowDateTime()
        {
            if (instance_ == null)
            {
                return;
            }
            // This snapshot is the only device-time input to GetNowDateTime, so the corrected time
            // stays the same until this is called again.
            instance_.nowDate_ = DateTime.Now;
        }

        /// 現在の時刻を持っているかどうか
        private static bool IsNowValid()
        {
            if (instance_ == null)
            {
                return false;
            }

            return (instance_.nowDate_ != InvalidDate);
        }

        /// 現在の時刻を返す
        public static DateTime GetNowDateTime()
        {
            if (instance_ == null)
            {
                return DateTime.Now;
            }
            // Example: server time 12:00:00 arrived when the device read 09:00:00, and
            // SetupNowDateTime later stored 09:00:30, so the result is 12:00:30.
            if (IsValid() && IsNowValid())
            {
                // (最後に保存した現在時刻) - (最後にサーバー時刻を取得した時点の時刻) から、  
                // (現在時刻) - (最後にサーバー時刻を取得した時点の時刻) を取得し（経過時間）、
                // (サーバー時刻) に加算して返す
                return (instance_.timestamp + (instance_.nowDate_ - instance_.timestampNow));
            }
            // Reached before the first server response or before SetupNowDateTime has been called.
            solritor.Debug.Warning("TimeManager: no valid data");
            return DateTime.Now;
        }

        /// 現在の時刻を返す（UTC）
        public static DateTime GetNowDateTimeUtc()
        {
            if (instance_ == null)
            {
                return DateTime.UtcNow;
            }
            // The elapsed span comes from two local device readings, so the same span is added to
            // the UTC base.
            if (IsValid() && IsNowValid())
            {
                // (最後に保存した現在時刻) - (最後にサーバー時刻を取得した時点の時刻) から、  
                // (現在時刻) - (最後にサーバー時刻を取得した時点の時刻) を取得し（経過時間）、
                // (サーバー時刻) に加算して返す
                return (instance_.timestampUtc + (instance_.nowDate_ - instance_.timestampNow));
            }
            solritor.Debug.Warning("TimeManager: no valid data");
            return DateTime.UtcNow;
        }

        /// サーバー時刻を取得するリクエスト送信
        public static void SendGetTimeRequest(bool setupStartPlay = false)
        {
            if (instance_ == null)
            {
                return;
            }
            var request = NetRequestFactory.BuildGetTimeRequest();
            // The time fields change only when "time" is present and non-null, but setupStartPlay
            // runs either way; without valid data the start time then comes from the device clock.
            request.Callback += (response) =>
            {
                if (response.ContainsKey("time") && response["time"] != null)
                {
                    instance_.timestampUtc = TimelineDataHelper.GetDateTimeByNetString(response["time"].ToString());
                    instance_.timestamp = instance_.timestampUtc.ToLocalTime();         // Local化.
                    // Taken at receipt so that it pairs with the server value; elapsed time is
                    // measured from this moment.
                    instance_.timestampNow = DateTime.Now;
                    
                    // ScheduleCheckin returns early while a check-in is pending, so repeated
                    // fetches start no extra coroutines.
                    instance_.ScheduleCheckin();
                }
                if (setupStartPlay)
                {
                    SetupStartPlay();
                }
            };
            NetServiceLocator.GetService().SendRequest(request);
        }
        
        /// プレイ開始の時間をセット
        public static void SetupStartPlay()
        {
            if (instance_ == null)
            {
                return;
            }
            instance_.startPlayDate_ = GetNowDateTime();
        }

        /// プレイ開始時間を持っているかどうか
        private static bool IsStartPlayValid()
        {
            if (instance_ == null)
            {
                return false;
            }

            return (instance_.startPlayDate_ != InvalidDate);
        }

        /// プレイ開始からの時間を取得する
        public static TimeSpan GetPlayTime()
        {
            if ((instance_ != null) && IsStartPlayValid())
            {
                // Both ends come from GetNowDateTime, so the span uses one clock source. Without a
                // start time it returns a zero span.
                return (GetNowDateTime() - instance_.startPlayDate_);
            }
            solritor.Debug.Warning("TimeManager: no valid startPlayDate data");
            return new TimeSpan(0);
        }

        /// スタンプ送信時の時刻をセット
        public static void SetupSendStamp()
        {
            if (instance_ == null)
            {
                return;
            }
            instance_.sendStampDate_ = GetNowDateTime();
        }

        /// スタンプ送信時間を持っているかどうか
        private static bool IsSendStampValid()
        {
            if (instance_ == null)
            {
                return false;
            }

            return (instance_.sendStampDate_ != InvalidDate);
        }

        /// スタンプが送信できるかどうか
        public static bool IsSendableStamp()
        {
            if (instance_ == null)
            {
                return false;
            }
            // If no stamp has ever been sent, sending is allowed at once.
            if (IsSendStampValid())
            {
                // スタンプ送信から15秒経過しているかどうか
                return (GetNowDateTime() >= GetSendStampForbidEndDateTime());
            }
            return true;
        }

        /// スタンプが送信できなくなる時間
        public static DateTime GetSendStampForbidEndDateTime()
        {
            if (instance_ == null)
            {
                return new DateTime(0);
            }
            if (IsSendStampValid())
            {
                // Example: a stamp sent at 10:00:00 gives 10:00:15, and IsSendableStamp is true
                // from that moment on.
                return (instance_.sendStampDate_ + new System.TimeSpan(0, 0, 15));
            }
            return new DateTime(0);
        }

        /// チェックイン状態をリセットする
        public static void ResetCheckinDone()
        {
            if (instance_ == null)
            {
                return;
            }
            // Set true only by the check-in response callback; this is the only place that clears
            // it.
            instance_.checkinDone = false;
        }

        /// チェックイン状態を返す
        public static bool IsCheckinDone()
        {
            if (instance_ == null)
            {
                return false;
            }
            return instance_.checkinDone;
        }

        /// チェックインを予約する
        private void ScheduleCheckin()
        {
            // Without a valid player ID nothing is scheduled, and only a later server-time
            // response tries again.
            if((instance_.checkinScheduled == true) || (GameSave.IsPlayerIDValid() == false))
            {
                return;
            }

            checkinScheduled = true;
            StartCoroutine(CheckinCoroutine());
        }

        /// チェックイン待機
        private IEnumerator CheckinCoroutine()
        {
            // プレイヤーIDを元に開始時間をずらす
            long playerID = 0;
            long.TryParse(GameSave.PlayerID, out playerID);
            // Example: PlayerID "7265" gives 7265 % 3600 = 65, so the target is the next UTC
            // midnight plus 65 seconds. An ID that does not parse leaves 0, giving midnight
            // exactly. The offset spreads players over the first hour.
            DateTime checkinUtc = GetNowDateTimeUtc().Date.AddDays(1).AddSeconds(playerID % (60 * 60));

            // 1日の境界を過ぎるまで待つ
            while (true)
            {
                if(checkinUtc <= GetNowDateTimeUtc())
                {
                    break;
                }
                // Polls every 10 seconds, so the request goes out up to about 10 seconds after the
                // target.
                yield return new WaitForSeconds(10);
            }

            NetRequest checkinRequest = NetRequestFactory.BuildCheckinRequest();
            checkinRequest.Callback += (response) =>
            {
                // クエストの完了報告の受け取り
                if (response.ContainsKey("completedQuests") && response["completedQuests"] != null)
                {
                    PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as System.Collections.IList);
                }
                this.checkinDone = true;
            };
            NetServiceLocator.GetService().SendRequest(checkinRequest);
            // Cleared before rescheduling so that ScheduleCheckin does not return early. The
            // current time is now past the boundary, so the new target falls on the following day.
            checkinScheduled = false;

            // 次のチェックインを予約する
            ScheduleCheckin();
        }
    }
}
