/*
 * Claims a present from the server and shows the result in an OK dialog. The constructor opens an
 * empty OK dialog and sends the claim request. On success, the callback records the present ID in
 * the player's present flags, reads the item and gold amounts from the response, and fills the
 * dialog. Callers poll IsReceive, read GetError, then call Terminate to close the dialog.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	public class EventPresent
	{
		private DialogWindow	dialog_ = null;
		private bool			isReceive_ = false;
		private int				gold_ = 0;
		private int				itemNum_ = 0;
		private string			itemID_ = string.Empty;
		private string			error_ = string.Empty;



		// ---------------------------------------------------------------- //
		// public

		public EventPresent(string presentID)
		{
			dialog_ = EventUty.OKDialogStart(string.Empty);
			Request(presentID);
		}
		/// <summary>
		/// True if the ID is in the player's present flags, which the success callback adds to.
		/// </summary>
		public static bool Already(string presentID)
		{
			return PlayerMng.GetInstance().MyPlayer.PresentFlags.Contains(presentID);
		}
		public void Terminate()
		{
			if (dialog_ != null) {
				EventUty.OKDialogEnd(dialog_);
				dialog_ = null;
				Debug.Log("EventPresent: Terminate");
			}
		}
		public void Request(string presentID)
		{
			var req = NetRequestFactory.BuildClaimPresentRequest(presentID);
			req.Block = true;

			// Gold is captured before sending so that a response carrying only a new gold total
			// can be turned into the amount gained.
			int fromGold = InventoryData.Inventory.Gold;

			req.Callback += delegate(IDictionary<string, object> response) {
				isReceive_ = true;
				Debug.Log("Present received: " + presentID);

				PlayerMng.GetInstance().MyPlayer.PresentFlags.Add(presentID);

				// If several entries are item IDs, the last one enumerated is the one shown.
				foreach (KeyValuePair<string, object> entry in response) {
					if (IngredientItemData.IsValidID(entry.Key) || ConsumableItemData.IsValidID(entry.Key)) {
						itemID_ = entry.Key.ToString();
						itemNum_ = int.Parse(entry.Value.ToString());
					}
				}

				// presentGold is the gained amount itself; gold is a new total, e.g. 1500 returned
				// with 1200 held before gives 300.
				if (response.ContainsKey("presentGold")) {
					gold_ = int.Parse(response["presentGold"].ToString());
				} else if (response.ContainsKey("gold")) {
					gold_ = int.Parse(response["gold"].ToString()) - fromGold;
				}

				if (dialog_ != null) {
					if (itemID_ != string.Empty) {
						// A count of 1 or less uses the singular message; 2 or more also pass the
						// count.
						if (itemNum_ < 2) {
							dialog_.StartDialog(
								DialogWindow.DlgType.OK,
								"MES_ReceiveItem",
								null,
								null,
								new List<string>(new string[] {TextMng.GetTextObj("MES_" + itemID_).GetDispText(0)} )
							);
						} else {
							dialog_.StartDialog(
								DialogWindow.DlgType.OK,
								"MES_ReceiveItems",
								null,
								null,
								new List<string>(new string[] {TextMng.GetTextObj("MES_" + itemID_).GetDispText(0), itemNum_.ToString()} )
							);
						}
					} else {
						dialog_.StartDialog(
							DialogWindow.DlgType.OK,
							"MES_ReceiveGold",
							null,
							null,
							new List<string>(new string[] {gold_.ToString()} )
						);
					}
				}
			};
			req.ErrorCallback += delegate(IDictionary<string, object> response) {
				isReceive_ = true;
				error_ = response["error"].ToString();
				Debug.Log("Present Error: " + error_);
			};
			NetServiceLocator.GetService().SendRequest(req);
		}
		public bool IsReceive()
		{
			// Needs a success or error reply and, if a dialog exists, that it has ended; an error
			// reply does not refill the dialog, so completion then waits on that dialog or on
			// Terminate having cleared it.
			return (isReceive_ && (dialog_ == null || dialog_.IsDialogEnd()));
		}
		public string GetError()
		{
			return error_;
		}
	}
}
