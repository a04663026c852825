/*
 * Static front for a single BuildingMngImpl held in the static field impl_. Create must run first,
 * because LoadData, UnloadData, IsDataLoaded and GetBuildingSetData forward straight to impl_ with
 * no null check. Destroy drops the instance so Create can be called again.
 */
using UnityEngine;

namespace Pelrania {
    /// <summary>
    /// 建造物管理.
    /// </summary>
    public class BuildingMng {

        //===============================================
        // パブリック変数
        //===============================================
        /// <summary>
        /// インスタンス.
        /// </summary>
        private static BuildingMngImpl impl_;

        //===============================================
        // メソッド
        //===============================================

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public BuildingMng() {

        }

        /// <summary>
        /// 生成.
        /// </summary>
        public static void Create() {
            // A second Create logs an error and keeps the existing instance instead of replacing
            // it.
            if (impl_ != null) {
                solritor.Debug.Error("シングルトンオブジェクトBuildingMngImplを多重生成");
                return;
            }

            impl_ = new BuildingMngImpl();
        }

        /// <summary>
        /// 破棄.
        /// </summary>
        public static void Destroy() {
            // Calling Destroy when nothing was created does nothing.
            if (impl_ == null) {
                return;
            }

            impl_ = null;
        }

        /// <summary>
        /// 実体取得.
        /// </summary>
        public static BuildingMngImpl GetImplement() {
            // Returns null before Create and after Destroy.
            return impl_;
        }

        // 初期化.
        private void Init() {
        }

        // 解放.
        private void Term() {
        }

        /// <summary>
        /// データ読み込み.
        /// </summary>
        public static void LoadData() {
            impl_.LoadData();
        }

        /// <summary>
        /// データ破棄.
        /// </summary>
        public static void UnloadData() {
            impl_.UnloadData();
        }

        /// <summary>
        /// データ読み込み済みか.
        /// </summary>
        public static bool IsDataLoaded() {
            return impl_.IsDataLoaded();
        }

        /// <summary>
        /// 建造物データ取得.
        /// </summary>
        /// <param name="mapName">マップ名.</param>
        public static BuildingSetData GetBuildingSetData(string mapName) {
            // The lookup by map name is left entirely to the implementation.
            return impl_.GetBuildingSetData(mapName);
        }

    }

}
