/*
 * Draws a world-map travel route as a textured ribbon mesh. The path is a cubic Bézier curve
 * through the first four control points of the travel info looked up by dungeon ID. It is sampled
 * at 25 points, and each of its 24 segments becomes a quad 32 units wide. The constructor builds a
 * GameObject with a mesh and renderer, either borrowing another track's material or creating its
 * own. PreDestroy tears all of this down, destroying the material only when this track owns it.
 * Update applies visibility and rebuilds the mesh only when the dungeon ID or UV offset differs
 * from the cached values, so any UV scroll causes a full rebuild. GetTrackPosByArriveRatio
 * evaluates the same curve.
 */
using UnityEngine;
using System.Collections.Generic;
using solritor;

namespace Pelrania
{
    //========================================================================
    ///**
    //    ワールドマップの移動経路.
    ///*/
    public class WorldMapTrack : WorldMapPartsBase
    {
        /*========================================================================*/
        /// メッシュバッファ.
        private struct MeshBuf
        {
            /// <summary>
            /// False forces the next visible SetupDisp to rebuild whatever the parameters are.
            /// </summary>
            public bool isCached;
            public string dungeonID;                // キャッシュ用.
            public Vector2 uvOfs;                   // キャッシュ用.


            /// 全クリア.
            public void Clear()
            {
                isCached = false;
                dungeonID = null;
                uvOfs = Vector2.zero;
            }

            /// パラメータ保存.
            public void CacheParam(string _dungeonID, Vector2 _uvOfs)
            {
                dungeonID = _dungeonID;
                uvOfs = _uvOfs;
            }

            /// パラメータ一致チェック.
            public bool IsParamEqualToCache(string _dungeonID, Vector2 _uvOfs)
            {
                // Strings are compared by value; two nulls count as equal.
                if (_dungeonID != dungeonID) { return false; }
                if (_uvOfs != uvOfs) { return false; }

                return true;
            }
        };


        /*========================================================================*/
        ///**
        // * 定数.
        ///@{*/
        private const float TRACK_POS_Z = -0.25f;
        /// <summary>
        /// 24 segments need 25 sample points, 96 vertices and 144 triangle indices.
        /// </summary>
        private const int BASE_DIV_NUM = 24;
        /// <summary>
        /// Full ribbon width; each side lies half of this from the centre line.
        /// </summary>
        private const float BASE_WIDTH = 32.0f;
        ///@}


        /*========================================================================*/
        ///**
        // * メンバ変数.
        ///*/
        private List<Vector3> trackPoses_;          ///< 経路.
        private string dungeonID_;                  ///< 経路に対応するダンジョンのID.
        private Vector2 uvOfs_;                     ///< uvのオフセット.

        private MeshBuf meshBuf_;

        /// <summary>
        /// When true, TermDisp leaves the material alone because the other track owns it.
        /// </summary>
        private bool isByShare_;                    ///< リソースを共有しているか.

        private DispObject dispObj_;                ///< 表示オブジェクト.



        /*========================================================================*/
        ///**
        // *  constructor.
        ///*/
        public WorldMapTrack(WorldMapTrack shareTrack, int layer = 0)
        {
            // shareTrack must still have its display object, since its renderer's material is read
            // during construction.
            Init(shareTrack, layer);
        }


        /// public: 解放前呼び出し.
        public void PreDestroy()
        {
            Term();
        }


        /*========================================================================*/
        /// 初期化.
        private void Init(WorldMapTrack shareTrack, int layer)
        {
            trackPoses_ = new List<Vector3>();
            uvOfs_ = Vector2.zero;
            meshBuf_.Clear();

            isByShare_ = (shareTrack != null);

            InitDisp(shareTrack, layer);
        }


        /// 解放.
        private void Term()
        {
            TermDisp();
        }


        /// 更新.
        public void Update()
        {
            // After PreDestroy the display object is gone and Update does nothing.
            if (dispObj_ == null) { return; }

            // 表示中なら適当にシェイプを変える([workaround] Alphaのせめぎで、たまに描画されない現象対策).
            if (isDisp_)
            {
                dispObj_.SetupTransformTRS(Vector3.zero, Vector3.zero, Vector3.one, false);
            }
            SetupDisp();
        }


        /// 表示設定.
        public override void SetDisp(bool isDisp)
        {
            SetDisp(isDisp, false);
        }

        /// 表示設定.
        public override void SetDisp(bool isDisp, bool isImmediately)
        {
            isDisp_ = isDisp;
            // Otherwise the new value reaches the renderer at the next Update through SetupDisp.
            if (isImmediately)
            {
                dispObj_.GetMeshRenderer().enabled = isDisp_;
            }
        }


        /// ダンジョンID設定.
        public void SetDungeonID(string dungeonID)
        {
            dungeonID_ = dungeonID;
        }


        /// UVオフセット設定.
        public void SetUVOffset(Vector2 uvOfs)
        {
            uvOfs_ = uvOfs;
        }


        /// 到達割合から、経路上の座標取得.
        public Vector3 GetTrackPosByArriveRatio(float arriveRatio)
        {
            // The ratio is clamped to 0..1, where 0 is the first control point and 1 is the
            // fourth.
            return CalcTrackPos(arriveRatio);
        }




        /*========================================================================*/
        /// 表示オブジェクト初期化.
        private void InitDisp(WorldMapTrack shareTrack, int layer)
        {
            dispObj_ = new DispObject();

            var obj = new GameObject("WorldMapTrack_");
            obj.layer = layer;
            dispObj_.SetGameObject(obj);
            dispObj_.SetTransform(obj.transform);

            var mf = obj.AddComponent<MeshFilter>();
            mf.mesh = new Mesh();
            dispObj_.SetMesh(mf.mesh);
            dispObj_.SetMeshFilter(mf);

            var mr = obj.AddComponent<MeshRenderer>();
            if (shareTrack != null)
            {
                // The material is shared, so texture or colour changes show on both tracks.
                mr.sharedMaterial = shareTrack.dispObj_.GetMeshRenderer().sharedMaterial;
            } else {
                mr.sharedMaterial = new Material( Shader.Find("Custom/TransTex_VtxColor"));
                mr.sharedMaterial.mainTexture = DataLoader.GetAsset<Texture2D>("worldmap/track/track_01");
                // Repeat wrapping lets UV offsets beyond 0..1 tile the texture.
                mr.sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
                mr.sharedMaterial.mainTexture.filterMode = FilterMode.Bilinear;
                mr.sharedMaterial.color = Color.white;
            }
            dispObj_.SetMeshRenderer(mr);
        }


        /// 表示オブジェクト解放.
        private void TermDisp()
        {
            if (dispObj_ != null)
            {
                // メッシュレンダラー.
                var mr = dispObj_.GetMeshRenderer();
                if (mr != null)
                {
                    if (!isByShare_)
                    {
                        // Only a material this track created is destroyed; a borrowed one stays
                        // with its owner.
                        GameObject.Destroy(mr.sharedMaterial);
                    }
                    mr.sharedMaterial = null;
                    GameObject.Destroy(mr);
                    dispObj_.SetMeshRenderer(null);
                }

                // メッシュフィルター.
                var mf = dispObj_.GetMeshFilter();
                if (mf != null)
                {
                    // The mesh was created in InitDisp and belongs to this track.
                    GameObject.Destroy(mf.mesh);
                    mf.mesh = null;
                    dispObj_.SetMesh(null);
                    GameObject.Destroy(mf);
                    dispObj_.SetMeshFilter(null);
                }

                // ゲームオブジェクト.
                var obj = dispObj_.GetGameObject();
                if (obj != null)
                {
                    GameObject.Destroy(obj);
                    dispObj_.SetGameObject(null);
                    dispObj_.SetTransform(null);
                }

                dispObj_ = null;
            }
        }


        /// 表示オブジェクト使用リソース、パラメータ更新系処理.
        private void SetupDisp()
        {
            var mesh = dispObj_.GetMesh();
            var mr = dispObj_.GetMeshRenderer();

            var disp = isDisp_;
            // Visibility is applied every update. While the track is hidden, the rebuild is
            // skipped and the cache is kept.
            mr.enabled = disp;

            if (!disp)
            {
                return;
            }

            if (meshBuf_.isCached)
            {
                if (meshBuf_.IsParamEqualToCache(
                    dungeonID_,
                    uvOfs_))
                {
                    return;
                }
                meshBuf_.isCached = false;
            }

            // 再計算.
            SetupTrack();
            var texSize = new Vector2(dispObj_.GetMeshRenderer().sharedMaterial.mainTexture.width,
                                      dispObj_.GetMeshRenderer().sharedMaterial.mainTexture.height);
            var vtxs = new Vector3[BASE_DIV_NUM * 4];
            var uvs = new Vector2[BASE_DIV_NUM * 4];
            var colors = new Color[BASE_DIV_NUM * 4];
            var tris = new int[BASE_DIV_NUM * 6];
            for (int i = 0; i < BASE_DIV_NUM; ++i)
            {
                var prevPos = trackPoses_[i];
                var nextPos = trackPoses_[i + 1];
                // At either end the missing neighbour is replaced by the segment's own endpoint,
                // so the tangent becomes one-sided.
                var prev2Pos = (i > 0) ? trackPoses_[i - 1] : prevPos;
                var next2Pos = (i < (BASE_DIV_NUM - 1)) ? trackPoses_[i + 2] : nextPos;

                // 前後の座標を使って法線作成.
                var prevNorm = new Vector2(-(nextPos.y - prev2Pos.y), (nextPos.x - prev2Pos.x));
                if ((prevNorm.x != 0.0f) || (prevNorm.y != 0.0f))
                {
                    prevNorm = prevNorm.normalized * BASE_WIDTH;
                }
                // This uses points i and i+2, the same pair as the next segment's prevNorm, so
                // adjacent quads share edge positions.
                var nextNorm = new Vector2(-(next2Pos.y - prevPos.y), (next2Pos.x - prevPos.x));
                if ((nextNorm.x != 0.0f) || (nextNorm.y != 0.0f))
                {
                    nextNorm = nextNorm.normalized * BASE_WIDTH;
                }

                // centerを起点に始点、終点を作成.
                var texSt = new Vector2(uvOfs_.x, 1.0f + uvOfs_.y);         // 要はスクロール方向に縦方向のUVを配置する.
                var texEd = new Vector2(1.0f + uvOfs_.x, uvOfs_.y);

                var idx = 4 * i;

                // Vertices 0 and 2 are the two sides at the next point; vertices 1 and 3 are the
                // two sides at the previous point.
                vtxs[idx    ] = new Vector3(nextPos.x + (nextNorm.x * -0.5f), nextPos.y + (nextNorm.y * -0.5f), TRACK_POS_Z);       // 次座標＋次法線の半分.
                vtxs[idx + 1] = new Vector3(prevPos.x + (prevNorm.x * -0.5f), prevPos.y + (prevNorm.y * -0.5f), TRACK_POS_Z);       // 前座標＋前法線の半分.
                vtxs[idx + 2] = new Vector3(nextPos.x + (nextNorm.x *  0.5f), nextPos.y + (nextNorm.y *  0.5f), TRACK_POS_Z);       // 次座標＋次法線の半分.
                vtxs[idx + 3] = new Vector3(prevPos.x + (prevNorm.x *  0.5f), prevPos.y + (prevNorm.y *  0.5f), TRACK_POS_Z);       // 前座標＋前法線の半分.

                // Example with zero offset: (0,0), (0,1), (1,0) and (1,1) for vertices 0 to 3.
                uvs[idx    ] = new Vector2(texSt.x, texEd.y);
                uvs[idx + 1] = new Vector2(texSt.x, texSt.y);
                uvs[idx + 2] = new Vector2(texEd.x, texEd.y);
                uvs[idx + 3] = new Vector2(texEd.x, texSt.y);

                for (int v = 0; v < 4; ++v)
                {
                    colors[idx + v] = Color.white;
                }
            }

            // 頂点配列作成.
            for (int i = 0; i < BASE_DIV_NUM; ++i)
            {
                var triIdx = 6 * i;
                var vtxIdx = 4 * i;

                // Each quad is split into triangles (0,1,2) and (2,1,3) of its four vertices.
                tris[triIdx] = vtxIdx;
                tris[triIdx + 1] = vtxIdx + 1;
                tris[triIdx + 2] = vtxIdx + 2;
                tris[triIdx + 3] = vtxIdx + 2;
                tris[triIdx + 4] = vtxIdx + 1;
                tris[triIdx + 5] = vtxIdx + 3;
            }

            // キャッシュ.
            meshBuf_.CacheParam(dungeonID_, uvOfs_);
            meshBuf_.isCached = true;

            // 経路メッシュに反映.
            mesh.Clear();
            mesh.vertices = vtxs;
            mesh.uv = uvs;
            mesh.colors = colors;
            mesh.triangles = tris;

            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.Optimize();
            // Marks the mesh as frequently updated, since UV scrolling rebuilds it.
            mesh.MarkDynamic();
        }


        /// 通常の経路の座標配列、再計算処理（対象ダンジョンの制御点から経路を取得）.
        private void SetupTrack()
        {
            trackPoses_.Clear();
            // Samples t = i/24 for i = 0..24, giving 25 points including both ends.
            for (int i = 0; i <= BASE_DIV_NUM; ++i)
            {
                // 初期位置を配置する.
                var basePos = CalcTrackPos((float)i / (float)BASE_DIV_NUM);
                trackPoses_.Add(basePos);
            }
        }


        /// 出現経路の位置計算処理.
        private Vector3 CalcTrackPos(float arriveRatio)
        {
            if (arriveRatio < 0.0f)
            {
                arriveRatio = 0.0f;
            } else if (arriveRatio > 1.0f)
            {
                arriveRatio = 1.0f;
            }

            var masTravelInfo = TownDataHelper.SearchTravelInfoByDungeonID(dungeonID_);
            // With fewer than four control points, or none, every position is the origin with z 0.
            var ctrlPoses = masTravelInfo.ctrlPoses;

            // 3次制御点方式のベジエ曲線を使用.
            var t = arriveRatio;
            // These Bernstein weights always sum to 1. Example: at t = 0.5 they are 0.125, 0.375,
            // 0.375 and 0.125.
            var B0 = (1.0f - t) * (1.0f - t) * (1.0f - t);
            var B1 = (3.0f * t) * (1.0f - t) * (1.0f - t);
            var B2 = (3.0f * t) * t * (1.0f - t);
            var B3 = t * t * t;

            var pos = Vector3.zero;
            if ((ctrlPoses != null) && (ctrlPoses.Length >= 4))
            {
                pos.x = ctrlPoses[0].x * B0 + ctrlPoses[1].x * B1 + ctrlPoses[2].x * B2 + ctrlPoses[3].x * B3;
                pos.y = ctrlPoses[0].y * B0 + ctrlPoses[1].y * B1 + ctrlPoses[2].y * B2 + ctrlPoses[3].y * B3;
                pos.z = TRACK_POS_Z;
            }

            return pos;
        }

    };

}   // Pelrania
