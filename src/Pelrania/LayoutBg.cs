/*
 * Adds layout parts on top of a backdrop: text frames, title frames, an overlaid wall image and
 * horizontal rules. CreateParts builds one UI control per LayoutInfo through UIMng and keeps it
 * together with its info. SetupParts then recomputes every control's position and size from the
 * backdrop's current area on each Update and SetDisp, so the parts follow the backdrop. Frames are
 * windows whose size scales with that area; rules are sprites whose size is an absolute scale
 * factor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 背景 + 枠・罫線のレイアウト
	/// 位置とサイズ(枠)は背景の表示範囲に対する比率、罫線のサイズは拡大率、z は rangeZ に対する比率
	/// </summary>
	public class LayoutBg : BackdropBg
	{
		public enum PartsType
		{
			TextArea,	// テキスト枠
			TextTitle,	// 見出し枠
			DoubleWall,	// 背景の重ね (uvs で範囲指定)
			HR_SS,		// 水平罫線
			HR_S,
			HR_M,
			HR_L,
		}

		public class LayoutInfo
		{
			public PartsType type;
			public Vector3   pos;
			public Vector2   size;
			public float[]   uvs;

			public LayoutInfo(PartsType _type, Vector3 _pos, Vector2 _size, float[] _uvs = null)
			{
				type = _type;
				pos  = _pos;
				size = _size;
				uvs  = _uvs;
			}
		}

		private struct Parts
		{
			public LayoutInfo info;
			public UICtrl     ctrl;
		}

		private List<Parts> parts_ = new List<Parts>();
		/// <summary>
		/// Shared by all instances, so every control name is unique even when several layouts exist
		/// or one is rebuilt.
		/// </summary>
		static private int totalIndex_ = 0;

		protected void CreateParts(LayoutInfo[] infoList)
		{
			// Rebuilding replaces all earlier parts instead of adding to them.
			DestroyParts();

			foreach (LayoutInfo info in infoList) {
				string name = "LayoutBg" + info.type + "_" + (totalIndex_++);
				switch (info.type) {
				case PartsType.TextArea:
				case PartsType.TextTitle:
				case PartsType.DoubleWall:
					{
						float[] uvs = info.uvs;
						string resPath = "common/button_01";
						if (info.type == PartsType.DoubleWall) {
							resPath = "common/common_wall";
							// The wall overlay defaults to the whole wall texture. Text areas
							// default to the full list frame and titles to the list bar region of
							// the button sheet.
							if (uvs == null) { uvs = GameConst.CommonFullUvs; }
						} else if (uvs == null) {
							uvs = (info.type == PartsType.TextArea) ? GameConst.CommonListUvs : GameConst.CommonListBarUvs;
						}
						UIMng.GetInstance().AddWindow(new UIWindowBuildInfo(name, Vector3.zero, Vector2.zero, uvs, false, resPath, string.Empty));
					}
					break;
				default:
					// Rules use a sprite whose animation name is the lowercased type name; for
					// example, HR_M becomes hr_m.
					UIMng.GetInstance().AddSprite(new UISpriteBuildInfo(name, Vector3.zero, Vector2.one, info.type.ToString().ToLower(), "common/button_01.uss", string.Empty));
					break;
				}
				Parts parts = new Parts();
				parts.info = info;
				parts.ctrl = UIMng.GetInstance().SearchControlByName(name);
				parts_.Add(parts);
			}
			// Laid out at once, so the new parts get their real placement instead of the zero
			// position and size they were created with.
			SetupParts(false);
		}

		protected void DestroyParts()
		{
			foreach (Parts parts in parts_) {
				if (parts.ctrl != null) {
					UIMng.GetInstance().DeleteControl(parts.ctrl);
				}
			}
			parts_.Clear();
		}

		public bool IsPartsOperating()
		{
			foreach (Parts parts in parts_) {
				if (parts.ctrl != null && parts.ctrl.IsOperating()) { return true; }
			}
			return false;
		}

		public void SetPartsInputPriority(int inputPriority)
		{
			foreach (Parts parts in parts_) {
				if (parts.ctrl != null) { parts.ctrl.SetInputPriority(inputPriority); }
			}
		}

		public override void Update()
		{
			base.Update();
			SetupParts(false);
		}

		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			base.SetDisp(isDisp, isImmediately);
			SetupParts(isImmediately);
		}

		public override void SetParentGameObject(GameObject parentObj)
		{
			base.SetParentGameObject(parentObj);
			foreach (Parts parts in parts_) {
				if (parts.ctrl != null) {
					parts.ctrl.SetParentGameObject(parentObj);
				}
			}
		}

		// 背景の表示範囲に合わせて配置
		private void SetupParts(bool isImmediately)
		{
			Vector3 bgPos  = GetSuitableDispPos();
			Vector2 bgSize = GetSuitableDispSize();
			foreach (Parts parts in parts_) {
				if (parts.ctrl == null) { continue; }
				LayoutInfo info = parts.info;
				// x and y are fractions of the backdrop size added to its centre; z is a fraction
				// of the backdrop's depth range added to its base depth. Example: bgPos (0,0),
				// bgSize 1000×600 and info.pos (0.25, -0.1) give (250, -60).
				Vector3 pos = new Vector3(bgPos.x + info.pos.x * bgSize.x, bgPos.y + info.pos.y * bgSize.y, GetPosZ() + info.pos.z * GetRangeZ());
				parts.ctrl.SetDisp(isDisp_, isImmediately);
				parts.ctrl.SetPos(pos);
				UIWindowCtrl winCtrl = parts.ctrl as UIWindowCtrl;
				if (winCtrl != null) {
					// Windows take their fraction of the area as size. Any other control takes
					// info.size directly as its scale.
					winCtrl.SetSize(new Vector2(info.size.x * bgSize.x, info.size.y * bgSize.y));
				} else {
					parts.ctrl.SetScale(new Vector3(info.size.x, info.size.y, 1.0f));
				}
			}
		}
	}
}
