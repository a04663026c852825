/*
 * Caches mail message contents fetched from the server, keyed by message ID, in the single static
 * Mail instance. GetUnfetchedMessageIDs compares the player's message status list with that cache.
 * FetchMessages sends those IDs in batches, and each response callback parses the entries with
 * ParseMailMessage and caches the unexpired ones. It then marks expired or missing messages as
 * Deleted on the player and calls SetupNewArrivalMessages. IsNeedToFetchMessages reuses the same
 * ID scan to report whether any fetch is pending.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania {
	public class MailData {
		/// <summary>
		/// This is the batch size for FetchMessages; for example, 23 unfetched IDs produce requests
		/// of 10, 10 and 3.
		/// </summary>
		private const int MaxMessageIDsPerRequest = 10;
        /// <summary>
        /// Every static method reads and writes this shared instance, so the fetch path never fills
        /// the cache of any other MailData instance.
        /// </summary>
        public static MailData Mail = new MailData();

		private Dictionary<string, MailMessage> _MailMessages = new Dictionary<string, MailMessage>();

		public MailData() {
		}

		public Dictionary<string, MailMessage> MailMessages {
			get {
				return this._MailMessages;
			}
			private set {
				this._MailMessages = value;
			}
		}

		public MailMessage GetMailMessage(string id) {
			// Returns null, rather than throwing, for a null or empty id or for one not yet
			// cached.
			if (!string.IsNullOrEmpty(id) && this._MailMessages.ContainsKey(id)) {
				return this._MailMessages[id];
			} else {
				return null;
			}
		}

		public static bool IsNeedToFetchMessages() {
			IList<string> unfetchedIDs = MailData.GetUnfetchedMessageIDs();
			return (unfetchedIDs.Count > 0);
		}

		public static void FetchMessages(bool isBlock=false) {
			IList<string> unfetchedIDs = MailData.GetUnfetchedMessageIDs();
			if (unfetchedIDs.Count > 0) {
				// Each batch gets its own request and callback, and each callback captures only
				// its own batch's fetchIDs.
				for (int i = 0; i < unfetchedIDs.Count; i += MaxMessageIDsPerRequest) {
					int count = Mathf.Min(unfetchedIDs.Count - i, MaxMessageIDsPerRequest);
					// The cast works because GetUnfetchedMessageIDs builds a List<string>.
					List<string> fetchIDs = (unfetchedIDs as List<string>).GetRange(i, count);
					NetRequest request = NetRequestFactory.BuildGetMessagesRequest(fetchIDs, true);
					// isBlock is copied onto every batch's request.
					request.Block = isBlock;
					request.Callback += (response) => {
						if (response.ContainsKey("messages") && response["messages"] != null) {
							IDictionary<string, object> messages = response["messages"] as IDictionary<string, object>;
							PlayerData player = PlayerMng.GetInstance().MyPlayer;
							foreach (var message in messages) {
								string messageId = message.Key;
								MailMessage mailMessage = MailData.ParseMailMessage(message.Value as IDictionary<string, object>);
								// Expired messages are not cached; they are marked Deleted
								// instead, so later scans in GetUnfetchedMessageIDs skip them.
								if (mailMessage.IsExpired()) {
									if (player != null) {
										player.SetMessageStatus(messageId, MessageStatus.Deleted);
									}
								} else {
									if (Mail._MailMessages.ContainsKey(messageId)) {
										Mail._MailMessages[messageId] = mailMessage;
									} else {
										Mail._MailMessages.Add(messageId, mailMessage);
									}
								}
							}
							if (player != null) {
								// IDs that were requested but are absent from the response are
								// also marked Deleted, so they are not requested again on the next
								// fetch.
								foreach (var messageId in fetchIDs) {
									if (!messages.ContainsKey(messageId)) {
										player.SetMessageStatus(messageId, MessageStatus.Deleted);
									}
								}
								player.SetupNewArrivalMessages();
							}
						}
					};
					NetServiceLocator.GetService().SendRequest(request);
				}
			}
		}

		/// <summary>
		/// Skips messages whose status is Deleted and those already in Mail's cache. Returns an
		/// empty list when there is no current player.
		/// </summary>
		private static IList<string> GetUnfetchedMessageIDs() {
			IList<string> unfetchedIDs = new List<string>();
			PlayerData player = PlayerMng.GetInstance().MyPlayer;
			if (player != null) {
				foreach (var message in player.Messages) {
					if (message.Value == MessageStatus.Deleted) {
						continue;
					}
					string messageId = message.Key;
					if (!Mail._MailMessages.ContainsKey(messageId)) {
						unfetchedIDs.Add(messageId);
					}
				}
			}
			return unfetchedIDs;
		}

		/// <summary>
		/// Fills a new MailMessage, setting only keys that are present and non-null, so absent
		/// fields keep MailMessage's defaults. Numeric fields go through int.Parse on their string
		/// form, which throws on non-numeric text.
		/// </summary>
		private static MailMessage ParseMailMessage(IDictionary<string, object> data) {
			MailMessage mailMessage = new MailMessage();
			if (data.ContainsKey("id") && data["id"] != null) {
				mailMessage.ID = data["id"].ToString();
			}
			if (data.ContainsKey("name") && data["name"] != null) {
				mailMessage.Name = data["name"].ToString();
			}
			if (data.ContainsKey("gold") && data["gold"] != null) {
				mailMessage.Gold = int.Parse(data["gold"].ToString());
			}
			if (data.ContainsKey("chestKey") && data["chestKey"] != null) {
				mailMessage.ChestKey = int.Parse(data["chestKey"].ToString());
			}
			if (data.ContainsKey("battleCoin") && data["battleCoin"] != null) {
				mailMessage.BattleCoin = int.Parse(data["battleCoin"].ToString());
			}
			if (data.ContainsKey("itemID") && data["itemID"] != null) {
				mailMessage.ItemId = data["itemID"].ToString();
			}
			if (data.ContainsKey("itemQuantity") && data["itemQuantity"] != null) {
				mailMessage.ItemQuantity = int.Parse(data["itemQuantity"].ToString());
			}
			if (data.ContainsKey("eventFlagName") && data["eventFlagName"] != null) {
				mailMessage.EventFlagName = data["eventFlagName"].ToString();
			}
			if (data.ContainsKey("eventFlagValue") && data["eventFlagValue"] != null) {
				mailMessage.EventFlagValue = data["eventFlagValue"].ToString();
			}
			if (data.ContainsKey("titles") && data["titles"] != null) {
				// GetTitle and GetBody look up these maps by the current locale, and each value is
				// stored as its string form.
				mailMessage.Titles.Clear();
				foreach (var item in data["titles"] as IDictionary<string, object>) {
					mailMessage.Titles.Add(item.Key, item.Value.ToString());
				}
			}
			if (data.ContainsKey("bodies") && data["bodies"] != null) {
				mailMessage.Bodies.Clear();
				foreach (var item in data["bodies"] as IDictionary<string, object>) {
					mailMessage.Bodies.Add(item.Key, item.Value.ToString());
				}
			}
			if (data.ContainsKey("sendDate") && data["sendDate"] != null) {
				// Dates are converted to UTC so that IsExpired compares them against the current
				// time in UTC.
				mailMessage.SendDate = TimelineDataHelper.GetDateTimeByNetString(data["sendDate"].ToString()).ToUniversalTime();
			}
			if (data.ContainsKey("expirationDate") && data["expirationDate"] != null) {
				mailMessage.ExpirationDate = TimelineDataHelper.GetDateTimeByNetString(data["expirationDate"].ToString()).ToUniversalTime();
			}
			return mailMessage;
		}
	}
}
