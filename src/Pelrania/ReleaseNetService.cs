/*
 * Service that NetServiceLocator.Startup registers when the device has a connection. Sending and
 * finalizing follow the same scheme as DebugNetService. Offline sends show a retry dialog, GETs
 * run up to MaxGetRequests at once with the rest in GetQueue, and POSTs run one at a time from the
 * head of PostQueue. BlockCount opens and closes the shared wait dialog. Responses are not logged,
 * and errors use the empty base handler.
 */
namespace Pelrania
{
    using UnityEngine;

    /// <summary>
    /// リリース時にこのクラスを利用する。
    /// </summary>
    public class ReleaseNetService : NetService
    {
        public ReleaseNetService()
        {
            // Installs the process-wide certificate callback, replacing the one set by any service
            // constructed earlier.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = TrustAllCertificatePolicy.ServerCertificateValidation;
            // Without the environment variable the base is joined from pieces, with the literal's
            // dots turned into hyphens, so 1.62 becomes 1-62 ahead of the host suffix.
            UrlBase = System.Environment.GetEnvironmentVariable("PELRANIA_SERVER_URL") ?? "https://" + "1.62".Replace(".", "-") + "-dot-game-server.example/";
        }

        public override void SendRequest(NetRequest request)
        {
            NetServiceLocator.UpdateNetReachability();
            if (NetServiceLocator.NetReachability == NetworkReachability.NotReachable)
            {

                // for some reason the non-lambda VV way of adding this as the OnCancel callback doesn't work. (nothing happens)
                DialogWindow messageDialog;
                messageDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
                messageDialog.Async = true;
                messageDialog.SetFullWidth(false);
                messageDialog.StartDialog(DialogWindow.DlgType.OK, NetErrorMessage.NoNetConnection.TextName, null, null, null, string.Empty);
                // Decide retries through SendRequest, which checks reachability again; any other
                // result drops the request.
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
                if (request.Builder.Type == NetRequestType.GET)
                {
                    // With 50 GETs running, the next one waits in GetQueue.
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

                    // Enqueued even when started, so the head is always the running POST.
                    PostQueue.Enqueue(request);
                }

                // Only started requests count toward BlockCount; queued ones are counted when
                // FinalizeRequest starts them.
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


        public override void FinalizeRequest(NetRequest request)
        {
            if (request.Builder.Type == NetRequestType.GET)
            {
                GetCount--;

                // Refilling the freed slot keeps GetCount at its limit while GETs are waiting.
                if (GetQueue.Count > 0)
                {
                    var next = GetQueue.Dequeue();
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
                // The dequeued head is taken to be the finished POST, which holds while POSTs run
                // one at a time.
                PostQueue.Dequeue();

                if (PostQueue.Count > 0)
                {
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

            // Released after the next request starts, so back-to-back blocking requests keep the
            // dialog open.
            if (request.Block)
            {
                BlockCount--;
                if (BlockCount == 0)
                {
                    EndNetDialogImpl();
                }
            }
        }
    }
}
