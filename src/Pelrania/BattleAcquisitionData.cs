/*
 * Holds what is gained during a quest: ingredient item strings, Exp, Orb and battle point records.
 * It converts this data to and from a string-keyed dictionary for progress data. The static
 * constructor creates the two shared instances, Acquisition and EnemyAcquisition, once, and the
 * static clear methods reset both together. CopyFrom rebuilds each list and adds each battle point
 * record through its Clone, so the copy gets its own lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using solritor;

namespace Pelrania
{
	/// <summary>
	/// 記録の獲得情報：クエスト攻略中で使用
	/// </summary>
	public class BattleAcquisitionData
	{
		public List<string> IngredientItems{ get; private set; }
		public int Exp{ get; set; }
		public int Orb{ get; set; }
		public List<BattlePointData> BattlePoints{ get; private set; }
		public BattleAcquisitionData()
		{
			IngredientItems = new List<string> ();
			Exp = 0;
			Orb = 0;
			BattlePoints = new List<BattlePointData> ();
		}

		public BattleAcquisitionData Clone()
		{
			BattleAcquisitionData info = new BattleAcquisitionData ();
			Debug.Assert (info != null);
			info.CopyFrom (this);
			return info;
		}

		/// <summary>
		/// Each list is cleared before it is filled, so copying into an instance that already holds
		/// data replaces that data instead of merging with it.
		/// </summary>
		public void CopyFrom(BattleAcquisitionData battleAcquisition)
		{
			IngredientItems.Clear ();
			IngredientItems.AddRange (battleAcquisition.IngredientItems);
			Exp = battleAcquisition.Exp;
			Orb = battleAcquisition.Orb;
			BattlePoints.Clear ();
			foreach (BattlePointData data in battleAcquisition.BattlePoints) {
				BattlePoints.Add (data.Clone ());
			}
		}

		public static BattleAcquisitionData Acquisition;
		public static BattleAcquisitionData EnemyAcquisition;

		static BattleAcquisitionData()
		{
			Acquisition = new BattleAcquisitionData ();
			EnemyAcquisition = new BattleAcquisitionData ();
		}

		public static void ClearAcquisitionAll()
		{
			Acquisition.Clear ();
			EnemyAcquisition.Clear ();
		}
		public static void ClearBattleAcquisitionAll()
		{
			Acquisition.ClearBattle ();
			EnemyAcquisition.ClearBattle ();
		}
		public void Clear()
		{
			IngredientItems.Clear ();
			Exp = 0;
			Orb = 0;
			BattlePoints.Clear ();
		}
		/// <summary>
		/// Only Orb is reset here. Ingredients, Exp and battle points are kept, unlike Clear, which
		/// resets all four.
		/// </summary>
		public void ClearBattle()
		{
			Orb = 0;
		}

		/// <summary>
		/// Adds up GetTotalPoint for every record. An empty list gives 0.
		/// </summary>
		public int GetTotalBattlePoint()
		{
			int totalBattlePoint = 0;
			foreach(BattlePointData battlePointData in BattlePoints){
				totalBattlePoint += battlePointData.GetTotalPoint ();
			}
			return totalBattlePoint;
		}

		/// <summary>
		/// Builds plain List&lt;object&gt; and Dictionary values. The keys written here are the
		/// same ones ParseProgressData reads back.
		/// </summary>
		public IDictionary GetProgressData()
		{
			IDictionary dict = new Dictionary<string, object>();
			// 素材
			IList itemList = new List<object> ();
			foreach(string itemString in IngredientItems){
				itemList.Add (itemString);
			}
			dict.Add ("ingredientItems", itemList);
			// 経験値
			dict.Add ("experience", Exp);
			// オーブ
			dict.Add ("orb", Orb);

			// 記録獲得ポイント
			IList points = new List<object> ();
			foreach(BattlePointData battlePointData in BattlePoints){
				points.Add(battlePointData.GetProgressData ());
			}
			dict.Add ("battlePoints", points);
			return dict;
		}

		/// <summary>
		/// A field is overwritten only when its key is present with a non-null value, so a missing
		/// key keeps the current value. A non-IList list value is ignored. Numbers are read with
		/// ToString and then int.Parse, so a non-numeric value throws FormatException.
		/// </summary>
		public void ParseProgressData(IDictionary data)
		{
			if (data == null) {
				return;
			}

			if (data.Contains ("ingredientItems") && data ["ingredientItems"] != null) {
				IList itemList = data ["ingredientItems"] as IList;
				if (itemList != null) {
					IngredientItems.Clear ();
					foreach(object itemObj in itemList){
						IngredientItems.Add (itemObj.ToString ());
					}
				}
			}
			if (data.Contains ("experience") && data ["experience"] != null) {
				Exp = int.Parse( data ["experience"].ToString () );
			}
			if (data.Contains ("orb") && data ["orb"] != null) {
				Orb = int.Parse( data ["orb"].ToString () );
			}
			if (data.Contains ("battlePoints") && data ["battlePoints"] != null) {
				IList recordList = data ["battlePoints"] as IList;
				if (recordList != null) {
					BattlePoints.Clear ();
					foreach (object recordObj in recordList) {
						var record = new BattlePointData ();
						// An entry that is not a dictionary still adds a default BattlePointData.
						// The result therefore has as many records as the input list; for example,
						// three entries give three records.
						if (recordObj is IDictionary) {
							record.ParseProgressData (recordObj as IDictionary);
						}
						BattlePoints.Add (record);
					}
				}
			}
		}
	}
}
