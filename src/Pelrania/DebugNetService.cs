/*
 * Service aimed at the test server unless the environment variable says otherwise. It queues and
 * throttles requests with the counters and queues kept in NetService, and logs each response in
 * color. When the device is offline, SendRequest shows an OK dialog that retries on confirmation.
 * Otherwise GETs run up to MaxGetRequests at once and POSTs run one at a time in arrival order.
 * The counters stay correct only if FinalizeRequest runs once for each started request, because it
 * frees the slot, starts the next queued request and releases the wait dialog.
 */
namespace Pelrania
{
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// デバッグ用NetServiceクラス
    /// </summary>
    public class DebugNetService : NetService
    {
        /// <summary>
        /// Used when PELRANIA_SERVER_URL is unset; endpoint paths carry no leading slash, so this
        /// base ends with one.
        /// </summary>
        public const string TestUrlBase = "https://game-server-test.example/";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DebugNetService()
        {
            // ServicePointManager's callback is process-wide, so the most recently constructed
            // service sets it; the installed check accepts a certificate only when no SSL policy
            // errors are reported.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = TrustAllCertificatePolicy.ServerCertificateValidation;
            // A set environment variable wins over the built-in test base.
            UrlBase = System.Environment.GetEnvironmentVariable("PELRANIA_SERVER_URL") ?? TestUrlBase;
        }

        /// <summary>
        /// GET/POSTのリクエストをさばく一時的な何かがあったやんけい
        /// </summary>
        /// <param name="request"></param>
        public override void SendRequest(NetRequest request)
        {
            // ネットワーク状況を確認
            NetServiceLocator.UpdateNetReachability();
            if (NetServiceLocator.NetReachability == NetworkReachability.NotReachable)
            {
                // ネットワーク状況を確認して、繋がらない場合は、やめておく。
                DialogWindow messageDialog;
                // Each offline attempt creates its own dialog, which is destroyed by its own
                // callback.
                messageDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
                messageDialog.Async = true;
                messageDialog.SetFullWidth(false);
                messageDialog.StartDialog(DialogWindow.DlgType.OK, NetErrorMessage.NoNetConnection.TextName, null, null, null, string.Empty);
                // Decide retries through SendRequest, which checks reachability again, so the
                // dialog keeps coming back while offline; any other result drops the request
                // without queuing or counting it.
                messageDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) =>
                {
                    DialogWindowMng.GetInstance().DestroyDialogWindow(messageDialog);
                    if (result == DialogWindow.DlgResult.Decide)
                    {
                        this.SendRequest(request);
                    }
                };
                messageDialog.SetPos(Vector3.zero);
                messageDialog.SetTailAlign(DialogWindow.TailAlign.Center);
                messageDialog.SetTailDisp(false);
                messageDialog.SetForefront(true);
                messageDialog.SetTransparent(false);
                messageDialog.SetEnterType(DialogWindow.EnterType.None);
            }
            else
            {
                bool isStarted = false;
                // Only GET is tested here, so every other type takes the serialized POST path.
                if (request.Builder.Type == NetRequestType.GET)
                {
                    // GetCount counts running GETs; with 50 running, the 51st waits in GetQueue
                    // until a FinalizeRequest frees a slot.
                    if (GetCount < MaxGetRequests)
                    {
                        StartCoroutine(request.Execute());
                        isStarted = true;
                        GetCount++;
                    }
                    else
                    {
                        GetQueue.Enqueue(request);
                    }
                }
                else
                {
                    // only execute immediately if we have no outstanding POST requests.
                    if (PostQueue.Count == 0)
                    {
                        StartCoroutine(request.Execute());
                        isStarted = true;
                    }

                    // Enqueued even when started, so the head of PostQueue is always the POST in
                    // flight, which FinalizeRequest relies on when it dequeues.
                    PostQueue.Enqueue(request);
                }

                // Queued requests are not counted yet; they add to BlockCount when FinalizeRequest
                // starts them, so the wait dialog reflects running work only.
                if (isStarted && request.Block)
                {
                    if (BlockCount == 0) // run the real StartNetDialog rarely
                    {
                        StartNetDialogImpl();
                    }

                    BlockCount++;
                }
            }
        }

        /// <summary>
        /// 実行が終わったリクエストの後処理をする。
        /// </summary>
        /// <param name="request"></param>
        public override void FinalizeRequest(NetRequest request)
        {
            if (request.Builder.Type == NetRequestType.GET)
            {
                // Freeing the slot and refilling it from the queue keeps GetCount at its limit
                // while GETs wait, for example 50 to 49 and back to 50.
                GetCount--;

                if (GetQueue.Count > 0)
                {
                    NetRequest next = GetQueue.Dequeue();
                    StartCoroutine(next.Execute());
                    if (next.Block)
                    {
                        if (BlockCount == 0) // run the real StartNetDialog rarely
                        {
                            StartNetDialogImpl();
                        }

                        BlockCount++;
                    }

                    GetCount++;
                }
            }
            else if (request.Builder.Type == NetRequestType.POST)
            {
                // The dequeued head is taken to be the finished POST, since only the head is ever
                // running.
                PostQueue.Dequeue();

                if (PostQueue.Count > 0)
                {
                    // Peek starts the next POST but leaves it queued, making it the new in-flight
                    // head.
                    StartCoroutine(PostQueue.Peek().Execute());
                    if (PostQueue.Peek().Block)
                    {
                        if (BlockCount == 0) // run the real StartNetDialog rarely
                        {
                            StartNetDialogImpl();
                        }

                        BlockCount++;
                    }
                }
            }

            // Released after the next request is started, so with two blocking requests in a row
            // the count goes 1, 2, 1 and the dialog is not cancelled and reopened between them.
            if (request.Block)
            {
                BlockCount--;
                if (BlockCount == 0)
                {
                    EndNetDialogImpl();
                }
            }
        }

        public override void LogNetworkResponse(string url, WWW www, bool success = true)
        {
            var builder = new StringBuilder();

            // A null body falls back to the error text.
            var tmp = www.text ?? www.error;

            builder.Append("NETWORK (")
                .Append(url)
                .Append("): ")
                    .Append(success ? "<color=green>" : "<color=red>")
                    .Append(" (")
                    .Append(www.bytes.Length)
                    .Append("b) ");

            // An empty body logs a fixed success or failure word instead.
            if (tmp.Length == 0)
            {
                builder.Append(success ? "成功" : "失敗");
            }
            else if (tmp.Length > 140) // arbitrary length for just size
            {
                // A 300-character body keeps its first 137 characters plus three dots, 140 in all;
                // newlines are removed after the cut, so the result can be shorter.
                builder.Append(tmp.Substring(0, 137).Replace("\n", string.Empty)).Append("...");
            }
            else
            {
                builder.Append(tmp.Replace("\n", string.Empty));
            }

            builder.Append("</color>");

            solritor.Debug.Print(builder.ToString());
        }

        public override void HandleNetworkError(NetRequest request)
        {
            // The base method in NetService is empty, so errors get no handling here.
            base.HandleNetworkError(request);
        }
    }
}
