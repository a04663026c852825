/*
 * Finds a walkable route between two points on a grid of 16-unit steps using an A*-style search,
 * and keeps that route for later queries. It asks the TownAtariMng singleton which points are
 * blocked. FindPath fills pathList_ with packed coordinates, starting at the reached goal and
 * ending at the start. GetPathLength, GetPathDistance and GetPathCoord then read that list in
 * start-to-goal order. goalX_ and goalY_ are set by FindPath and read by the cost estimate during
 * that search, and Init must have run first, which both Create and CreateInstance do.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
	public class TownPathMng
	{
		// 経路探索単位(タイル単位).
		private const int	FIND_UNIT_X = 16;
		private const int	FIND_UNIT_Y = 16;

		// シングルトン.
		private static TownPathMng	instance_;


		public TownPathMng()
		{
		}

		/// <summary>
		/// Creates and registers the shared instance. A second call before Destroy logs an error
		/// and returns the existing instance instead of replacing it.
		/// </summary>
		public static TownPathMng Create()
		{
			if (instance_ != null) {
				solritor.Debug.Error("シングルトンオブジェクトTownPathMngを多重生成");
				return instance_;
			}

			instance_ = new TownPathMng();
			instance_.Init();

			return instance_;
		}

		/// <summary>
		/// Builds a separate, unregistered manager whose route list is independent of the shared
		/// instance; GetInstanc and Destroy only ever touch instance_, so they never see it.
		/// </summary>
		public static TownPathMng CreateInstance()
		{
			TownPathMng mng = new TownPathMng();
			
			if (mng != null) {
				mng.Init();
			}
			return mng;
		}


		/// <summary>
		/// Drops the shared instance's route list and clears the registration so Create can build a
		/// new one; does nothing when no instance exists.
		/// </summary>
		public static void Destroy()
		{
			if (instance_ == null) {
				return;
			}

			instance_.Term();
			instance_ = null;
		}

		public static TownPathMng GetInstanc()
		{
			return instance_;
		}

		private void Init()
		{
			pathList_ = new List<int>();
			solritor.Debug.Assert(pathList_ != null);
		}

		private void Term()
		{
			pathList_ = null;
		}

		public bool FindPath(float startX, float startY, float goalX, float goalY, float timeoutSec = 0.0f)
		{
			// The casts truncate toward zero, so 15.9 becomes 15 and -0.5 becomes 0.
			return FindPath((int)startX, (int)startY, (int)goalX, (int)goalY, timeoutSec);
		}

		public bool FindPath(int startX, int startY, int goalX, int goalY, float timeoutSec = 0.0f)
		{
			TownAtariMng	atariMng = TownAtariMng.GetInstance();

			if (atariMng == null) {
				return false;
			}

			// 到着地点が壁に当たっていたら失敗.
			if (atariMng.IsAtari(goalX, goalY) == true) {
				return false;
			}

			// Stored before the start node is scored, because CalcCostToGoal reads these fields.
			goalX_ = goalX;
			goalY_ = goalY;

			// 未チェック、チェック済み共に、キーが整数値のハッシュテーブルを使用することで
			// 高速化する.

			// ハッシュテーブル.
			Dictionary<int, TownPathNode>	nodeListToCheck = new Dictionary<int, TownPathNode>();
			Dictionary<int, TownPathNode>	nodeListCheckedOut = new Dictionary<int, TownPathNode>();

			// 最初のノードをハッシュテーブルに登録.
			TownPathNode startNode = new TownPathNode(startX, startY);
			startNode.CostToGoal = CalcCostToGoal(startNode);
			nodeListToCheck.Add(startNode.key, startNode);

			// 目標ノード.
			TownPathNode goalNode = new TownPathNode(goalX, goalY);
			TownPathNode currentNode;
			
			// Real time since startup is used, so the limit is unaffected by the game's time
			// scale.
			float	timeStart = Time.realtimeSinceStartup;
			
			for (;;) {
				// An empty candidate set means every reachable point was examined without meeting
				// the goal.
				if (nodeListToCheck.Count == 0) {
					return false;
				}
				
				// チェック候補リストから最小コストのノードを選出.
				currentNode = null;
				// Linear scan over all candidates; the strict comparison keeps the first minimum
				// found when totals tie.
				foreach (KeyValuePair<int, TownPathNode> pair	in	nodeListToCheck) {
					TownPathNode	currentNode_ = pair.Value;

					if (currentNode == null || currentNode.GetTotalCost() > currentNode_.GetTotalCost()) {
						currentNode = currentNode_;
					}
				}
			
				// 最小コストノードをチェック候補リストから削除.
				nodeListToCheck.Remove(currentNode.key);

				// 最小コストノードが目標地点と同じ座標ならば抜ける.
				if (currentNode.IsPosEqual(goalNode, 15.0f, 15.0f) == true) {
					// The goal node takes the reached node's position and parent, so the route
					// ends on that grid point, not on the exact requested goal.
					goalNode.CopyFrom(currentNode);
					break;
				}

				// 最小コストノードをチェック済みリストに登録.
				nodeListCheckedOut.Add(currentNode.key, currentNode);

				// 経路探索タイムが規定オーバーしていたら失敗.
				if (timeoutSec > 0.0f) {
					if (Time.realtimeSinceStartup - timeStart > timeoutSec) {
						Debug.Log("TownPathMng.FindPath: time out (over" + (timeoutSec * 1000.0f) + "ms)");
						return false;
					}
				}

				// 最小コストノードに接している８方向を調べる.
				int		x, y;
				int		localCheckedIndex0 = 0;	// 0:上下左右、1:斜め.
				// Pass 0 adds the four orthogonal neighbours and pass 1 the four diagonal ones, so
				// orthogonal nodes enter the candidate set first.
				for (localCheckedIndex0 = 0; localCheckedIndex0 < 2; localCheckedIndex0++) {
					for (y = -1; y <= 1; y++) {
						for (x = -1; x <= 1; x++) {
							if (y == 0 && x == 0) {
								continue;
							}
							
							if (localCheckedIndex0 == 0) {
								if (y != 0 && x != 0) {
									// 斜めはスキップ.
									continue;
								}
							} else {
								if (y == 0 || x == 0) {
									// 上下左右はスキップ.
									continue;
								}
							}

							int		nodePosX = currentNode.PosX + FIND_UNIT_X * x;
							int		nodePosY = currentNode.PosY + FIND_UNIT_Y * y;

							// 壁に当たっていたらスキップ.
							if (atariMng.IsAtari(nodePosX, nodePosY) == true){
								continue;
							}

							// コストを計算.
							int		costFromStart = currentNode.CostFromStart + 1;
							int		costToGoal = CalcCostToGoal(nodePosX, nodePosY);
							
							// ノード作成.
							TownPathNode	nodeNew = new TownPathNode(nodePosX, nodePosY);
							nodeNew.Parent = currentNode;
							nodeNew.CostFromStart = costFromStart;
							nodeNew.CostToGoal = costToGoal;

							// チェック候補リストに同じノードが存在するか調べる.
							TownPathNode	node = null;
							node = SearchInNodeList(nodeListToCheck, nodeNew);
							if (node != null) {
								// 存在した場合は、コストが小さい方のノード情報を更新する.
								if (nodeNew.GetTotalCost() < node.GetTotalCost()) {
									// Updating in place keeps the dictionary key valid, since the
									// position is unchanged; the node takes the cheaper parent and
									// costs.
									node.CopyFrom(nodeNew);
								}
								continue;
							}

							// チェック済みリストに同じノードが存在するか調べる.
							node = SearchInNodeList(nodeListCheckedOut, nodeNew);
							if (node != null) {
								// 存在した場合は、コストが小さい方のノード情報を更新して
								// チェック済みリストから削除してチェック候補リストに新規登録する.
								// (チェック候補リストに登録し直すのは、再度チェックするため).
								if (nodeNew.GetTotalCost() < node.GetTotalCost()) {
									nodeListCheckedOut.Remove(node.key);
									nodeListToCheck.Add(nodeNew.key, nodeNew);
								}
								continue;
							}

							// 両リストに存在しなかった場合はチェック候補リストに新規登録.
							nodeListToCheck.Add(nodeNew.key, nodeNew);
						}
					}
				}
			}

			TownPathNode	node2 = goalNode;

			// The route is rebuilt by following Parent links back from the goal node, so index 0
			// of pathList_ is the goal end and the last entry is the start.
			pathList_.Clear();
			for (;;) {
				// Packs X into the low 16 bits and Y into the high 16, so (32,48) becomes
				// 0x00300020. Readers sign-extend each half through short, so -16 round-trips.
				pathList_.Add((node2.PosX & 0xffff) | (node2.PosY << 16));
				node2 = node2.Parent;
				if (node2 == null) {
					break;
				}
			}

			return true;
		}

		public int GetPathLength()
		{
			return pathList_.Count;
		}

		/// <summary>
		/// Sums the straight-line lengths between consecutive route points from start to goal: an
		/// orthogonal step adds 16 and a diagonal one about 22.6. It expects a stored route, since
		/// it reads the last entry first.
		/// </summary>
		public float GetPathDistance()
		{
			int		pathLen = GetPathLength();
			float	lenX, lenY;
			float	sumPixelLen = 0.0f;

			float	oldPosX, oldPosY;
			float	newPosX, newPosY;
			oldPosX = (short)(pathList_[pathLen - 1] & 0xffff);
			oldPosY = (short)((pathList_[pathLen - 1] >> 16) & 0xffff);

			for (var i = 1; i < pathLen; ++i) {
				newPosX = (short)(pathList_[pathLen - 1 - i] & 0xffff);
				newPosY = (short)((pathList_[pathLen - 1 - i] >> 16) & 0xffff);

				lenX = newPosX - oldPosX;
				lenY = newPosY - oldPosY;
				sumPixelLen += Mathf.Sqrt(lenX * lenX + lenY * lenY);
				
				oldPosX = newPosX;
				oldPosY = newPosY;
			}
			return sumPixelLen;
		}
		
		/// <summary>
		/// Float form of the lookup; the outputs are whole numbers converted from the integer form.
		/// </summary>
		public bool GetPathCoord(int index, out float posX, out float posY)
		{
			int posX_i, posY_i;
			bool isGet = GetPathCoord(index, out posX_i, out posY_i);
			posX = posX_i;
			posY = posY_i;
			return isGet;
		}
		
		/// <summary>
		/// Index 0 is the start and GetPathLength()-1 the goal end. An out-of-range index returns
		/// false with both outputs set to 0.
		/// </summary>
		public bool GetPathCoord(int index, out int posX, out int posY)
		{
			int		pathLen = GetPathLength();

			if (index >= 0 && index < pathLen) {
				posX = (short)(pathList_[pathLen - 1 - index] & 0xffff);
				posY = (short)((pathList_[pathLen - 1 - index] >> 16) & 0xffff);
				return true;
			} else {
				posX = 0;
				posY = 0;
				return false;
			}
		}

		// ゴールまでのコスト(この場合は距離である.)
		private int CalcCostToGoal(int posX, int posY)
		{
			// Manhattan distance: from (0,0) to goal (40,8) it is 40 + 8 = 48.
			return Mathf.Abs(posX - goalX_) + Mathf.Abs(posY - goalY_);
		}
		
		private int CalcCostToGoal(TownPathNode node)
		{
			return CalcCostToGoal(node.PosX, node.PosY);
		}

		private TownPathNode SearchInNodeList(Dictionary<int, TownPathNode> nodeList, TownPathNode node)
		{
			if (nodeList.ContainsKey(node.key) == true) {
				return nodeList[node.key];
			}
			return null;
		}

		private List<int>	pathList_;
		private int			goalX_;
		private int			goalY_;
	}
}
