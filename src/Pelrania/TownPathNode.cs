/*
 * Holds one grid point of the path search, together with its parent link and the costs TownPathMng
 * uses to rank candidates and rebuild routes.
 */
using UnityEngine;

namespace Pelrania
{
	public class TownPathNode
	{
		private TownPathNode	parent_;
		private int				posX_;
		private int				posY_;
		
		private int				costFromStart_;
		private int				costToGoal_;

		public TownPathNode(int posX, int posY)
		{
			parent_ = null;
			posX_ = posX;
			posY_ = posY;
			costFromStart_ = 0;
			costToGoal_ = 0;
		}

		/// <summary>
		/// Packs Y into the high 16 bits and X into the low 16 bits, so (16,32) gives 0x00200010;
		/// this is the dictionary key for the search's node sets.
		/// </summary>
		public int			key			{ get { return (((posY_ & 0xffff) << 16) | ((posX_ & 0xffff))); } }
		public TownPathNode	Parent		{ get { return parent_; } set { parent_ = value; } }
		public int			PosX		{ get { return posX_; } set { posX_ = value; } }
		public int			PosY		{ get { return posY_; } set { posY_ = value; } }
		public int			CostFromStart { get { return costFromStart_; }  set { costFromStart_ = value; } }
		public int			CostToGoal	{ get { return costToGoal_; } set { costToGoal_ = value; } }

		public int GetTotalCost()
		{
			return costFromStart_ + costToGoal_;
		}

		public bool IsPosEqual(TownPathNode node)
		{
			return IsPosEqual(node, 0.0f, 0.0f);
		}
		
		/// <summary>
		/// Both axis differences must fall within their threshold, inclusive; the one-argument form
		/// therefore requires an exact match.
		/// </summary>
		public bool IsPosEqual(TownPathNode node, float thresholdX ,float thresholdY)
		{
			if (Mathf.Abs(posX_ - node.posX_) <= thresholdX && Mathf.Abs(posY_ - node.posY_) <= thresholdY) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Copies every field, including the parent reference, so afterwards both nodes point at
		/// the same parent object.
		/// </summary>
		public void CopyFrom(TownPathNode node)
		{
			parent_ = node.parent_;
			posX_ = node.posX_;
			posY_ = node.posY_;
			costFromStart_ = node.costFromStart_;
			costToGoal_ = node.costToGoal_;
		}
	}
}
