/*
 * Base for scene backgrounds made of an optional scroll background, buildings placed from map
 * data, and tappable spot buttons. Subclasses create these parts through the protected Create
 * methods, each of which first destroys the previous set. Update pushes the shared display and
 * operate flags down to every part each frame. A spot button receives input only while both the
 * scene and the all-spots switch allow it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// スクロール背景・建造物・スポットのアタリを持つ背景の基底.
	/// </summary>
	public class SceneBg
	{
		protected bool isDisp_;
		protected bool isOperate_;
		private bool isAtariOperateAll_ = true;
		private ScrollBg scrollBg_;
		private List<TownBuilding> buildings_ = new List<TownBuilding>();
		private List<AtariButton> ataries_ = new List<AtariButton>();

		public virtual void PreDestroy()
		{
		}

		public void Update()
		{
			if (scrollBg_) {
				scrollBg_.SetDisp(isDisp_);
				scrollBg_.SetOperate(isOperate_);
				scrollBg_.UpdateScrollBg();
			}
			foreach (TownBuilding building in buildings_) {
				building.SetDisp(isDisp_);
				building.Update();
			}
			foreach (AtariButton atari in ataries_) {
				atari.SetDisp(isDisp_);
				atari.SetOperate(isOperate_ && isAtariOperateAll_);
				atari.Update();
			}
		}

		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if (scrollBg_) {
				scrollBg_.SetDisp(isDisp, isImmediately);
			}
			foreach (TownBuilding building in buildings_) {
				building.SetDisp(isDisp, isImmediately);
			}
			foreach (AtariButton atari in ataries_) {
				// Buttons are updated here as well as in Update, so the new visibility takes
				// effect before the next frame.
				atari.SetDisp(isDisp);
				atari.Update();
			}
		}

		public void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
			// at once, so that a touch taken by a dialog is dropped before the scene reads the background
			if (scrollBg_) { scrollBg_.SetOperate(isOperate_); }
		}
		/// <summary>
		/// Only stored; it takes effect on the next Update.
		/// </summary>
		public void SetAtariOperateAll(bool isOperate)		{ isAtariOperateAll_ = isOperate; }
		public ScrollBg GetScrollBg()						{ return scrollBg_; }
		public int GetAtariNum()							{ return ataries_.Count; }
		/// <summary>
		/// The index must be below GetAtariNum(); no other check is made.
		/// </summary>
		public AtariButton GetAtari(int index)				{ return ataries_[index]; }
		public Vector3 GetAtariWorldPos(int index)			{ return ataries_[index].GetPos(); }

		protected void CreateScrollBg(string resPath)
		{
			DestroyScrollBg();
			scrollBg_ = ScrollBg.CreateScrollBg(resPath);
		}

		protected void DestroyScrollBg()
		{
			if (scrollBg_) {
				ScrollBg.DestroyScrollBg(scrollBg_);
			}
			// Cleared even when the test above fails, so a stale reference is never kept.
			scrollBg_ = null;
		}

		/// <summary>
		/// Places the map's buildings (BuildingMng) from buildingPath + resource name.
		/// </summary>
		protected void CreateBuildings(string mapName, string buildingPath)
		{
			DestroyBuildings();
			BuildingSetData set = BuildingMng.GetBuildingSetData(mapName);
			// A map without building data ends up with no buildings, because the old ones were
			// already removed.
			if (set == null) {
				return;
			}
			foreach (BuildingSetData.Building info in set.Buildings) {
				// The caller's folder prefix is joined directly to the resource name, so the
				// prefix must end with its own separator.
				TownBuilding building = new TownBuilding(buildingPath + info.resName, info.animName);
				building.SetPos(info.pos);
				buildings_.Add(building);
			}
		}

		protected void DestroyBuildings()
		{
			foreach (TownBuilding building in buildings_) {
				building.PreDestroy();
			}
			buildings_.Clear();
		}

		/// <summary>
		/// One button per spot of the map (SpotMng); sealed spots get none.
		/// </summary>
		protected void CreateAtari(string mapName)
		{
			DestroyAtari();
			SpotSetData set = SpotMng.GetSpotSetData(mapName);
			if (set == null || set.Spots == null) {
				return;
			}
			foreach (SpotData spot in set.Spots) {
				if (!spot.IsSealed) {
					ataries_.Add(new AtariButton(spot));
				}
			}
		}

		protected void DestroyAtari()
		{
			foreach (AtariButton atari in ataries_) {
				atari.PreDestroy();
			}
			ataries_.Clear();
		}
	}
}
