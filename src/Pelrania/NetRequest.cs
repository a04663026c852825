/*
 * Carries one server request through sending, response handling and error dialogs. Execute
 * attaches any callbacks the service holds for this request's Url and returns the HandleResponse
 * coroutine over the WWW that Builder builds. HandleResponse merges the JSON reply into Data and
 * calls Callback on an OK or ACCEPTED status. Otherwise it calls ErrorCallback and, unless
 * ResendPolicy is IGNORE, opens a dialog through Retry, Abort or Fail, whose callback closes it
 * and then calls ErrorResultCallback. The static ShowingErrorMessage flag, set by
 * CreateErrorDialog and shared by all requests, holds their coroutines until that dialog is
 * closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using solritor;

namespace Pelrania {

    /// <summary>
    /// <p>
    /// サーバへのリクエストデータを制御するクラス。
    /// </p>
    /// </summary>
    public class NetRequest {
    	/// <summary> リトライをする制限を設けるかどうか(デバッグ時のオフラインを許すために、ローカル保持とする)</summary>
		private static readonly bool LimitRetries = false;
		/// <summary> リトライするリミット回数 </summary>
		private static readonly int MaxRetries = 3;
		/// <summary> エラー ダイアログ表示中フラグ  </summary>
		private static bool ShowingErrorMessage = false;

        public delegate void NetCallback(IDictionary<string, object> obj);
        public delegate void NetResultCallback(IDictionary<string, object> obj, DialogWindow.DlgResult result);

        /// <summary>
        /// Builder starts null, and ResendPolicy reads through it, so Builder must be set before
        /// Execute or any ResendPolicy access. Data starts empty; values placed in it survive the
        /// reply unless the reply has the same key.
        /// </summary>
        public NetRequest() {
            Builder = null;
            Callback = null;
            Data = new Dictionary<string, object>();
            Block = false;
        }

		/// <summary> リトライした回数 </summary>
		private int retryCount = 0;

        public NetRequestURL Url { get; set; }
        public NetRequestBuilder Builder { get; set; }
        public NetRequestResendPolicy ResendPolicy {
            get { return Builder.ResendPolicy; }
            private set { Builder.ResendPolicy = value; }
        }

        public IDictionary<string, object> Data { get; set; }

        public event NetCallback Callback;
        public event NetCallback ErrorCallback;
        public event NetResultCallback ErrorResultCallback;

        public string Response { get; private set; }

        /// <summary>
        /// 通信するかどうか
        /// </summary>
        public bool Block { get; set; }

        private DialogWindow.DlgCallback AbortCallback() {
            // Used for server errors that carry a message ID. The dialog only closes, re-enables
            // operation and clears the flag, with no resend.
            return (result, window) => {
                DialogWindowMng.GetInstance().DestroyDialogWindow(window);
                GameMain.SetOperate(true);
                ShowingErrorMessage = false;	// 戻る
                if (ErrorResultCallback != null) {
                    ErrorResultCallback(Data, result);
                }
            };
        }

        private DialogWindow.DlgCallback RetryCallback() {
            return (result, window) => {
                DialogWindowMng.GetInstance().DestroyDialogWindow(window);
                GameMain.SetOperate(true);
                // Only Decide resends this same object through the service, so retryCount keeps
                // counting across resends; other results just close the dialog.
                if (result == DialogWindow.DlgResult.Decide) {
                    NetServiceLocator.GetService().SendRequest(this);
                }
                ShowingErrorMessage = false;
                if (ErrorResultCallback != null) {
                    ErrorResultCallback(Data, result);
                }
            };
        }

        private DialogWindow.DlgCallback FailCallback() {
            return (result, window) => {
                DialogWindowMng.GetInstance().DestroyDialogWindow(window);
                // Only Decide returns to the title.
                ShowingErrorMessage = false;
                if (result == DialogWindow.DlgResult.Decide) {
                    GameMain.SetOperate(true);
                    SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TITLE);
                }
                if (ErrorResultCallback != null) {
                    ErrorResultCallback(Data, result);
                }
            };
        }

		/// <summary>
		/// Execute  サーバへリクエストを送る
		/// </summary>
		public IEnumerator Execute() {
			solritor.Debug.Assert(Builder != null);

            // このリクエストに予約されているコールバックを登録
            if (NetServiceLocator.GetService().Callbacks.ContainsKey(Url)) {
                // Callbacks queued for this Url are added to the event and removed from the
                // service. They therefore fire for this request only, not for a later one with the
                // same Url.
                Callback += NetServiceLocator.GetService().Callbacks[Url];
                NetServiceLocator.GetService().Callbacks.Remove(Url);
            }
                
            return HandleResponse(Builder.BuildRequestWWW());
		}

        /// <summary>
        /// Handles the server response.
        /// </summary>
        /// <returns>The response.</returns>
        /// <param name="request">Request.</param>
        private System.Collections.IEnumerator HandleResponse(WWW request)
        {
            // レスポンスが返ってくるまで処理を停止
            yield return request;

            // FinalizeRequest runs before any result is examined, on success and failure alike.
            NetServiceLocator.GetService().FinalizeRequest(this);
            if (string.IsNullOrEmpty(request.error))
            {
                // ネットワーク通信成功
                Dictionary<string, object> response = (Dictionary<string, object>) MiniJSON.Json.Deserialize(request.text);
                // Every top-level reply field is copied into Data, overwriting an earlier value
                // with the same key, so callbacks receive the reply merged with what the caller
                // put there.
                foreach (KeyValuePair<string, object> pair in response) {
                    AddData(pair.Key, pair.Value);
                }

                // The reply must contain status; its text is parsed as an integer and compared
                // with NetRequestStatus values.
                int status = int.Parse(response["status"].ToString());
                if (status == (int) NetRequestStatus.OK ||
                    status == (int) NetRequestStatus.ACCEPTED) {
                    NetServiceLocator.GetService().LogNetworkResponse(Builder.Params["url"], request, true);
                    if (Callback != null) {
                        Callback(Data);
                    }
                } else {
                    // サーバからエラー
                    NetServiceLocator.GetService().LogNetworkResponse(Builder.Params["url"], request, false);
                    NetServiceLocator.GetService().HandleNetworkError(this);

                    if (ErrorCallback != null) {
                        ErrorCallback(Data);
                    }

                    // UNAUTHORIZED bypasses ResendPolicy and always shows the
                    // LoggedInOnDifferentDevice dialog with FailCallback. yield break ends the
                    // coroutine at once, so nothing later in this method runs.
                    if (status == (int) NetRequestStatus.UNAUTHORIZED) {
                        DialogWindow failureDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
                        failureDialog.Async = true;	// 非同期(SetFullWidthよりも前に設定必須)
						failureDialog.SetFullWidth(false);

                        GameMain.SetOperate(false);
                        failureDialog.StartDialog (DialogWindow.DlgType.OK, NetErrorMessage.LoggedInOnDifferentDevice.TextName, null, null, null);
                        failureDialog.Callback += FailCallback ();
                        failureDialog.SetPos (Vector3.zero);
                        failureDialog.SetTailAlign (DialogWindow.TailAlign.Center);
                        failureDialog.SetTailDisp (false);
                        failureDialog.SetForefront (true);
                        failureDialog.SetTransparent (false);
                        failureDialog.SetEnterType (DialogWindow.EnterType.None);
                        yield break;
					}else{
	                    if(ResendPolicy != NetRequestResendPolicy.IGNORE)
	                    {
		                    // A 500 status offers a retry. Any other error status expects an error
		                    // object with msgID, which picks the dialog text through
		                    // NetErrorMessage.GetError, and the whole object is passed as dialog
		                    // parameters. If the object or msgID is missing or has another type,
		                    // the exception is logged and the generic failure dialog is shown.
		                    if (status == (int) NetRequestStatus.INTERNAL_SERVER_ERROR) {
		                        Retry();
		                    } else {
		                        try {
		                            Dictionary<string, object> error = (Dictionary<string, object>) response["error"];
		                            Abort(NetErrorMessage.GetError(error["msgID"].ToString()), error);
		                        } catch (Exception caught) {
		                            UnityEngine.Debug.LogWarning(caught.Message);
		                            Fail();
		                        }
		                    }
	                        // Holds this coroutine until the dialog just opened is closed, since
	                        // each dialog callback clears the static flag.
	                        while(ShowingErrorMessage){	// エラーダイアログを閉じるまで待つ
								yield return null;
	                        }
	                    }
					}
                }

            } else {
                // ネットワーク通信失敗
                NetServiceLocator.GetService().LogNetworkResponse(Builder.Params["url"], request, false);
                NetServiceLocator.GetService().HandleNetworkError(this);

                if (ErrorCallback != null) {
                    ErrorCallback(Data);
                }

                if (ResendPolicy != NetRequestResendPolicy.IGNORE) {
                    // && binds tighter than ||, so each ContainsKey guards its own lookup. A
                    // transport error counts as retryable when 500 appears in the STATUS or NULL
                    // response header or in the error text; other transport errors end without a
                    // dialog.
                    if (request.responseHeaders.ContainsKey("STATUS") && request.responseHeaders["STATUS"].Contains("500") ||
                        request.responseHeaders.ContainsKey("NULL") && request.responseHeaders["NULL"].Contains("500") ||
                        request.error.Contains("500")) {
                        // Waits for a dialog that is already open, possibly from another request,
                        // before opening the retry dialog.
                        while(ShowingErrorMessage){	// エラーダイアログを閉じるまで待つ
							yield return null;
                        }
                        Retry();
                    }
                }
                 
            }
            request.Dispose();
		}

        private void Retry(Dictionary<string, object> parameters = null) {
			// With LimitRetries false, as declared, this branch is always taken and retries are
			// unbounded. With it true and MaxRetries 3, the first three calls show NetworkError
			// with a resend option, and the fourth shows NetworkFailure, whose Decide returns to
			// the title.
			if (!LimitRetries || retryCount < MaxRetries) {
				retryCount++;
				CreateErrorDialog(NetErrorMessage.NetworkError, parameters, RetryCallback());
			} else if (LimitRetries && retryCount >= MaxRetries) {
                CreateErrorDialog(NetErrorMessage.NetworkFailure, parameters, FailCallback());
            }
        }

        private void Abort(NetErrorMessage error, Dictionary<string, object> parameters = null) {
            CreateErrorDialog(error, parameters, AbortCallback());
        }

        private void Fail(Dictionary<string, object> parameters = null) {
            CreateErrorDialog(NetErrorMessage.NetworkFailure, parameters, FailCallback());
        }

        private void CreateErrorDialog(
            NetErrorMessage error,
            Dictionary<string, object> parameters,
            DialogWindow.DlgCallback callback) {
			
            // Operation is disabled and the shared flag is set before the dialog exists. The
            // chosen callback undoes both when the dialog closes, except that FailCallback
            // re-enables operation only on Decide.
            GameMain.SetOperate(false);
            ShowingErrorMessage = true;

            List<string> paramList = new List<string>();
            if (parameters != null && parameters.Count > 0) {
                // Parameters are read from the keys "0", "1" and onward in order, stopping at the
                // first missing or null one. Count also includes other keys, so for an error
                // object holding msgID and "0" it is 2: "0" is read, then "1" is missing and the
                // loop ends.
                for (int i = 0; i < parameters.Count; i++) {
                    if (!parameters.ContainsKey(i.ToString())) {	// キーがあるかどうか
                        break;
                    }
                    if (parameters[i.ToString()] == null) {
                        break;
                    }
                    string item = parameters[i.ToString()].ToString();

                    // Each value is tried as a consumable, equipment, ingredient and accessory ID
                    // in that order, and the first match supplies its display name.
                    if (ConsumableItemData.IsValidID(item)) {
                        paramList.Add(ConsumableItemData.GetDispName(item));
                        continue;
                    }
                    
                    if (EquipmentData.IsValidID(item)) {
                        paramList.Add(EquipmentData.GetDispName(item));
                        continue;
                    }
                    
                    if (IngredientItemData.IsValidID(item)) {
                        paramList.Add(IngredientItemData.GetDispName(item));
                        continue;
                    }

                    if (AccessoryItemData.IsValidID(item)) {
                        paramList.Add(AccessoryItemData.GetDispName(item));
                        continue;
                    }

                    // TEXTから探す
                    TextObj text = TextMng.GetTextObj("MES_" + item);
                    if (text.GetPageNum() > 0) {
                        paramList.Add(text.GetDispText(0));
                    } else {
                        paramList.Add(item);
                    }
                }
            }
            DialogWindow dialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
            dialog.Async = true;	// 非同期(SetFullWidthよりも前に設定必須)
			dialog.SetFullWidth(false);

            dialog.StartDialog(DialogWindow.DlgType.OK, error.TextName, null, null, paramList);
            dialog.Callback += callback;
            dialog.SetPos (Vector3.zero);
            dialog.SetTailAlign (DialogWindow.TailAlign.Center);
            dialog.SetTailDisp (false);
            dialog.SetForefront (true);
            dialog.SetTransparent (false);
            dialog.SetEnterType (DialogWindow.EnterType.None);
        }
				  
		/// <summary>
		/// Adds the data.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void AddData(string key, object value) {
			// Adds or overwrites, so a later value for a key replaces an earlier one without
			// throwing.
			if (Data.ContainsKey(key)) {
				Data[key] = value;
			} else {
				Data.Add(key, value);
			}
		}
    }
}
