/*
 * Keeps one shared TimelineMng that owns four TimelineContainer objects: received timelines, sent
 * timelines, a queue of timelines waiting to be sent, and timelines of followed players. Create
 * builds the instance and its containers. GetInstance returns that instance, and it is null before
 * Create or after Destroy. Destroy calls PreDestroy on each container and drops them.
 * PopSendingQueue removes the head of the sending queue.
 */
namespace Pelrania
{
    /// <summary>
    /// タイムライン管理クラス
    /// </summary>
    public class TimelineMng
    {
        /// <summary>
        /// シングルトンオブジェクトインスタンス
        /// </summary>
        private static TimelineMng instance_ = null;

        /// <summary>
        /// Queue of outgoing timelines; PopSendingQueue treats index 0 as the head, so entries
        /// leave from the front.
        /// </summary>
        public TimelineContainer SendingTimelines {get;private set;}
        private TimelineContainer recvTimelines_;		// 受信したタイムラインコンテナ
        public TimelineContainer ReceiveTimelines { get { return recvTimelines_; } }
        private TimelineContainer sendTimelines_;		// 送信したタイムラインコンテナ
        public TimelineContainer SendTimelines { get { return sendTimelines_; } }
        private TimelineContainer followSearchTimelines_; // フォローした相手のタイムラインコンテナ
        public TimelineContainer FollowSearchTimelines { get { return followSearchTimelines_; } }

        /// <summary>
        /// 生成処理
        /// </summary>
        public static TimelineMng Create()
        {
            // A second Create logs an error and hands back the existing instance without running
            // Init again, so the current containers are kept.
            if (instance_ != null) {
                solritor.Debug.Error("シングルトンオブジェクトTimelineMngを多重生成");
                return instance_;
            }
            instance_ = new TimelineMng ();
            instance_.Init ();
            return instance_;
        }

        /// <summary>
        /// 破壊処理
        /// </summary>
        public static void Destroy() {
            if (instance_ == null) {
                return;
            }
            instance_.Term ();
            instance_ = null;
        }

        public static TimelineMng GetInstance() {
            return instance_;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TimelineMng()
        {
        }

        /// <summary>
        /// Containers are made only in Init, which only Create calls, so SendingTimelines is null
        /// on an instance built with the public constructor or after Destroy; an empty queue is
        /// left as it is.
        /// </summary>
        public void PopSendingQueue()
        {
            if (SendingTimelines.GetTimelineNum() > 0)
            {
                SendingTimelines.DeleteTimelineAt(0);
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        void Init() {
            recvTimelines_ = new TimelineContainer ();
            solritor.Debug.Assert (recvTimelines_ != null);
            sendTimelines_ = new TimelineContainer ();
            solritor.Debug.Assert (sendTimelines_ != null);
            SendingTimelines = new TimelineContainer ();
            solritor.Debug.Assert (SendingTimelines != null);
            followSearchTimelines_ = new TimelineContainer ();
            solritor.Debug.Assert (followSearchTimelines_ != null);
        }

        /// <summary>
        /// 解放処理
        /// </summary>
        void Term()
        {
            // Each container gets PreDestroy before its reference is cleared; the null checks skip
            // containers that were never created.
            if (recvTimelines_ != null) {
                recvTimelines_.PreDestroy ();
                recvTimelines_ = null;
            }

            if (sendTimelines_ != null) {
                sendTimelines_.PreDestroy ();
                sendTimelines_ = null;
            }

            if (SendingTimelines != null) {
                SendingTimelines.PreDestroy ();
                SendingTimelines = null;
            }

            if (followSearchTimelines_ != null) {
                followSearchTimelines_.PreDestroy ();
                followSearchTimelines_ = null;
            }
        }
    }
}
