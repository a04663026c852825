/*
 * Loads a binary cell-and-animation asset from Resources, builds a Unity GameObject with its own
 * mesh and material, and redraws that mesh from the asset's cell records. LoadShare parses the
 * file once: it finds blocks with SearchBlock, loads the texture named in the link block unless
 * the material is borrowed from another Obj, records each cell's byte offset, sizes scratch
 * buffers for the largest cell and turns each animation's key waits into running totals. Callers
 * choose a fixed cell with SetCellNo or an animation with SetAnimNo, advance it with TickCellAnim,
 * then call Update, which rebuilds the quads in SetupDisp only when the cell or drawing parameters
 * changed. Unload, also reached through PreDestroy, releases the asset, material, mesh and
 * GameObject.
 */
using UnityEngine;

namespace solritor {
    public class Obj {
        /// <summary>
        /// Each tag packs four characters into a uint with the first character in the top byte;
        /// CheckFormat compares this one with the file header's FormatID, and SearchBlock compares
        /// the block tags with each block's BlockType.
        /// </summary>
        private const uint UASHEAD_TYPE_UCE = (((byte)'B') << 24)|(((byte)'O') << 16)|
        (((byte)'A') << 8)|(((byte)'U') << 0);
        private const uint CHRHEAD_TYPE = (((byte)'R') << 24)|(((byte)'A') << 16)|
        (((byte)'H') << 8)|(((byte)'C') << 0);
        private const uint ATRHEAD_TYPE = (((byte)'R') << 24)|(((byte)'T') << 16)|
        (((byte)'T') << 8)|(((byte)'A') << 0);
        /// <summary>
        /// Tag of the link block; after its header comes the texture file name read in LoadShare,
        /// and CheckFormat requires this block.
        /// </summary>
        private const uint LNKHEAD_TYPE = (((byte)'K') << 24)|(((byte)'N') << 16)|
        (((byte)'I') << 8)|(((byte)'L') << 0);
        private const uint MODHEAD_TYPE = (((byte)'E') << 24)|(((byte)'D') << 16)|
        (((byte)'O') << 8)|(((byte)'M') << 0);
        private const uint CELHEAD_TYPE = (((byte)'L') << 24)|(((byte)'L') << 16)|
        (((byte)'E') << 8)|(((byte)'C') << 0);
        private const uint ANMHEAD_TYPE = (((byte)'M') << 24)|(((byte)'I') << 16)|
        (((byte)'N') << 8)|(((byte)'A') << 0);
        private const uint ACTHEAD_TYPE = (((byte)'L') << 24)|(((byte)'T') << 16)|
        (((byte)'C') << 8)|(((byte)'A') << 0);
        private const uint LBLHEAD_TYPE = (((byte)'L') << 24)|(((byte)'B') << 16)|
        (((byte)'A') << 8)|(((byte)'L') << 0);
        private const uint CNMHEAD_TYPE = (((byte)'M') << 24)|(((byte)'U') << 16)|
        (((byte)'N') << 8)|(((byte)'C') << 0);
        private const uint SCRHEAD_TYPE = (((byte)'N') << 24)|(((byte)'R') << 16)|
        (((byte)'C') << 8)|(((byte)'S') << 0);
        /// <summary>
        /// Tag of the cell block: a header holding the cell count, then per cell a prim record
        /// followed by its OAM records.
        /// </summary>
        private const uint UCELHEAD_TYPE = (((byte)'L') << 24)|(((byte)'E') << 16)|
        (((byte)'C') << 8)|(((byte)'U') << 0);
        /// <summary>
        /// Tag of the animation block: a header holding the animation count, then per animation a
        /// prim record followed by its key records.
        /// </summary>
        private const uint UANMHEAD_TYPE = (((byte)'M') << 24)|(((byte)'N') << 16)|
        (((byte)'A') << 8)|(((byte)'U') << 0);

        /// <summary>
        /// Scratch geometry sized for the largest cell, plus the cell number and parameters last
        /// written to the Mesh, which SetupDisp compares against to skip rebuilding.
        /// </summary>
        private struct MeshBuf {
            public Vector3[] vertices;
            public Vector2[] uv;
            public Color[] colors;
            public int[] triangles;
            /// <summary>
            /// Largest OBJ count of any cell; it bounds how many quads a rebuild may write into the
            /// scratch arrays (4 vertices and 6 indices each).
            /// </summary>
            public int oamMax;
            public int oamNum;
            public int cellNo;
            public Vector2 scale;
            public float interval;
            public float animRot;
            public Vector2 animScale;

            /// <summary>
            /// Setting cellNo to -1 means no valid cell matches, so the first SetupDisp with a real
            /// cell after a Clear always rebuilds.
            /// </summary>
            public void Clear() {
                vertices = null;
                uv = null;
                colors = null;
                triangles = null;
                oamMax = 0;
                oamNum = 0;
                cellNo = -1;
                scale = Vector2.one;
                interval = 0f;
                animRot = 0f;
                animScale = Vector2.one;
            }
            public void CacheCellNo(int _cellNo) {
                cellNo = _cellNo;
            }
            public bool IsCellNoEqualToCache(int _cellNo) {
                return (_cellNo == cellNo);
            }
            public void CacheParam(Vector2 _scale, float _interval, float _animRot, Vector2 _animScale) {
                scale = _scale;
                interval = _interval;
                animRot = _animRot;
                animScale = _animScale;
            }
            /// <summary>
            /// Uses exact float and vector equality, so any change in scale, interval, rotation or
            /// animation scale forces a full rebuild.
            /// </summary>
            public bool IsParamEqualToCache(Vector2 _scale, float _interval, float _animRot, Vector2 _animScale) {
                return ((_scale == scale)
                 && (_interval == interval)
                 && (_animRot == animRot)
                 && (_animScale == animScale));
            }
        }

        /// <summary>
        /// After LoadShare, each key's WaitFrames holds the running end frame of that key; curFrame
        /// is the position inside the loop and curKeyNo the key TickCellAnim derived from it.
        /// </summary>
        private struct AnimInfo {
            public UAS_UCE_ANIM_KEY[] keyList;
            public int keyNum;
            public int curKeyNo;
            public int curFrame;
        }
        private struct CellInfo {
            /// <summary>
            /// Byte offset of the cell's prim record inside the asset bytes, so SetupDisp can
            /// re-read a cell without walking the block again.
            /// </summary>
            public uint cellPrimOfs;
        }
        /// <summary>
        /// True when the material came from another Obj; Unload then leaves that material alive
        /// because the other Obj owns it.
        /// </summary>
        private bool isByShare_;
        private DispObject dispObj_;
        private TextAsset asset_;
        private int assetDataSize_;
        private int cellNum_;
        private int cellNo_;
        private CellInfo[] cellInfoList_;
        private int animNum_;
        /// <summary>
        /// A negative value selects fixed-cell mode using cellNo_; zero or more selects an
        /// animation.
        /// </summary>
        private int animNo_;
        private AnimInfo[] animInfoList_;
        private MeshBuf meshBuf_;
        private bool isDisp_;
        private Vector3 pos_;
        private Vector2 scale_;
        private float interval_;

        public Obj() {
            Init();
        }

        /// <summary>
        /// 終了処理（ガーベッジコレクタが回収する前に投げられる終了処理）.
        /// </summary>
        public void PreDestroy() {
            // Term removes the collider first because DeleteCollider works through dispObj_, which
            // Unload sets to null.
            Term();
        }

        private void Init() {
            isByShare_ = false;
            dispObj_ = null;
            asset_ = null;
            assetDataSize_ = 0;
            cellInfoList_ = null;
            animInfoList_ = null;
            // The per-object drawing state (cell, animation, visibility, position, scale) is reset
            // by InitParam, not by the assignments above.
            meshBuf_.Clear();
            InitParam();
        }

        private void Term() {
            DeleteCollider();
            Unload();
        }

        /// <summary>
        /// Before a successful Load, after Unload, or after a failed format check, dispObj_ and
        /// asset_ are null and nothing is drawn.
        /// </summary>
        public void Update() {
            if (dispObj_ == null) {
                return;
            }
            if (asset_ == null) {
                return;
            }
            SetupDisp();
        }

        public void Load(string path) {
            LoadShare(path, null);
        }

        /// <summary>
        /// Unloads first, so calling it again releases the previous GameObject, material and asset;
        /// a non-null shareObj must already be loaded, since its renderer's material is read.
        /// </summary>
        public void LoadShare(string path, Obj shareObj) {
            Unload();
            InitParam();

            isByShare_ = (shareObj != null);

            dispObj_ = new DispObject();

            GameObject dispObjData = new GameObject("Obj_" + path);
            dispObj_.SetGameObject(dispObjData);
            dispObj_.SetTransform(dispObjData.transform);

            MeshFilter meshFilter = dispObjData.AddComponent<MeshFilter>();
            meshFilter.mesh = new Mesh();
            dispObj_.SetMesh(meshFilter.mesh);
            dispObj_.SetMeshFilter(meshFilter);

            MeshRenderer meshRenderer = dispObjData.AddComponent<MeshRenderer>();
            // A borrowed material already carries the other Obj's texture, which is why the link
            // block is skipped below when shareObj is set.
            if (shareObj != null) {
                meshRenderer.sharedMaterial = shareObj.dispObj_.GetMeshRenderer().sharedMaterial;
            } else {
                meshRenderer.sharedMaterial = new Material(Shader.Find("Custom/TransTex_VtxColor"));
                meshRenderer.sharedMaterial.color = Color.white;
            }
            dispObj_.SetMeshRenderer(meshRenderer);

            asset_ = Resources.Load(path) as TextAsset;
            assetDataSize_ = asset_.bytes.Length;
            // Unload destroys the GameObject just made and leaves the Obj empty, so later Update
            // calls do nothing.
            if (!CheckFormat()) {
                Unload();
                return;
            }

            UAS_UCE_CELL_HEADER cellPhr;
            UAS_UCE_CELL_PRIM cellPr;
            UAS_UCE_ANIM_HEADER animPhr;
            UAS_UCE_ANIM_PRIM animPr;
            UAS_UCE_ANIM_KEY animKey;
            UAS_UCE_CELL_OAM cellOam;
            NNS_NCE_LINK_HEADER linkHeader;
            int readPos = 0;
            int oamObjs, maxOamObjs;
            int animKeys;
            // The link block's file name has ".png" cut off and the directory of path put in
            // front, since Resources.Load takes paths without extensions; path "chr/hero" with
            // name "hero_tex.png" gives "chr/hero_tex".
            readPos = SearchBlock(readPos, LNKHEAD_TYPE);
            if ((readPos != -1) && (shareObj == null)) {
                linkHeader = new NNS_NCE_LINK_HEADER(asset_.bytes, readPos);
                readPos += NNS_NCE_LINK_HEADER.SizeOf;
                string pngFileName = Converter.GetString(asset_.bytes, readPos);
                int extPos = pngFileName.LastIndexOf(".png");
                if (extPos >= 0) {
                    pngFileName = pngFileName.Substring(0, extPos);    // .pngなし
                }
                int pathSeparatorPos = path.LastIndexOf("/");
                if (pathSeparatorPos >= 0) {
                    pngFileName = path.Substring(0, pathSeparatorPos + 1) + pngFileName;
                }
                Material material = meshRenderer.sharedMaterial;
                material.mainTexture = Resources.Load(pngFileName) as Texture2D;
                // Clamp stops UVs at a texture edge from wrapping to the opposite side, and Point
                // sampling takes single texels without blending neighbours.
                material.mainTexture.wrapMode = TextureWrapMode.Clamp;
                material.mainTexture.filterMode = FilterMode.Point;
            }
            // Searches from the start again, so the cell block is found wherever it sits relative
            // to the link block.
            readPos = SearchBlock(0, UCELHEAD_TYPE);
            maxOamObjs = 0;
            if (readPos != -1) {
                cellPhr = new UAS_UCE_CELL_HEADER(asset_.bytes, readPos);
                readPos += UAS_UCE_CELL_HEADER.SizeOf;
                cellNum_ = (int)cellPhr.Cells;
                cellInfoList_ = new CellInfo[cellNum_];
                // OAM records are only stepped over here to reach the next cell; SetupDisp reads
                // them later from the stored offset.
                for (int n = 0; n < cellNum_; n++) {
                    cellInfoList_[n].cellPrimOfs = (uint)readPos;
                    cellPr = new UAS_UCE_CELL_PRIM(asset_.bytes, readPos);
                    oamObjs = (int)cellPr.OBJs;
                    readPos += UAS_UCE_CELL_PRIM.SizeOf;
                    for (int oamN = 0; oamN < oamObjs; oamN++) {
                        cellOam = new UAS_UCE_CELL_OAM(asset_.bytes, readPos);
                        readPos += UAS_UCE_CELL_OAM.SizeOf;
                    }
                    if (oamObjs > maxOamObjs) {
                        maxOamObjs = oamObjs;
                    }
                }
                // If every cell has zero OBJs the arrays stay null, and SetupDisp writes no quads
                // because it clamps the count to oamMax of 0.
                if (maxOamObjs > 0) {
                    // Four corners and two triangles per quad; a largest cell of 3 pieces gives 12
                    // vertices and 18 indices.
                    meshBuf_.vertices = new Vector3[4 * maxOamObjs];
                    meshBuf_.uv = new Vector2[4 * maxOamObjs];
                    meshBuf_.colors = new Color[4 * maxOamObjs];
                    meshBuf_.triangles = new int[6 * maxOamObjs];
                }
                meshBuf_.oamMax = maxOamObjs;
                meshBuf_.oamNum = 0;
                meshBuf_.cellNo = -1;
            }
            readPos = SearchBlock(0, UANMHEAD_TYPE);
            if (readPos != -1) {
                animPhr = new UAS_UCE_ANIM_HEADER(asset_.bytes, readPos);
                readPos += UAS_UCE_ANIM_HEADER.SizeOf;
                animNum_ = (int)animPhr.Anims;
                animInfoList_ = new AnimInfo[animNum_];
                for (int n = 0; n < animNum_; n++) {
                    animPr = new UAS_UCE_ANIM_PRIM(asset_.bytes, readPos);
                    animKeys = (int)animPr.Keys;
                    readPos += UAS_UCE_ANIM_PRIM.SizeOf;
                    animInfoList_[n].keyList = new UAS_UCE_ANIM_KEY[animKeys];
                    for (int keyN = 0; keyN < animKeys; keyN++) {
                        animKey = new UAS_UCE_ANIM_KEY(asset_.bytes, readPos);
                        animInfoList_[n].keyList[keyN] = animKey;
                        readPos += UAS_UCE_ANIM_KEY.SizeOf;
                    }
                    animInfoList_[n].keyNum = animKeys;
                    animInfoList_[n].curKeyNo = 0;
                    animInfoList_[n].curFrame = 0;
                    // Turns per-key durations into running end frames: waits 4, 2, 6 become 4, 6,
                    // 12, so the last key holds the loop length 12. The sum is a ushort, so totals
                    // above 65535 wrap.
                    ushort offsetData = 0;
                    for (int keyN = 0; keyN < animKeys; keyN++) {
                        offsetData += animInfoList_[n].keyList[keyN].WaitFrames;
                        animInfoList_[n].keyList[keyN].WaitFrames = offsetData;
                    }
                }
            }
        }

        /// <summary>
        /// Each step checks for null first, so calling Unload before Load or twice in a row does
        /// nothing extra.
        /// </summary>
        public void Unload() {
            if (animInfoList_ != null) {
                animInfoList_ = null;
            }
            if (cellInfoList_ != null) {
                cellInfoList_ = null;
            }
            meshBuf_.Clear();

            if (asset_ != null) {
                Resources.UnloadAsset(asset_);
                asset_ = null;
            }

            if (dispObj_ != null) {
                MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();
                if (meshRenderer != null) {
                    if (!isByShare_) {
                        Object.Destroy(meshRenderer.sharedMaterial);
                    }
                    meshRenderer.sharedMaterial = null;
                    Object.Destroy(meshRenderer);
                    dispObj_.SetMeshRenderer(null);
                }
                MeshFilter meshFilter = dispObj_.GetMeshFilter();
                if (meshFilter != null) {
                    // The Mesh is an object separate from its MeshFilter, so it is destroyed on
                    // its own before the component is.
                    Object.Destroy(meshFilter.mesh);
                    meshFilter.mesh = null;
                    dispObj_.SetMesh(null);
                    Object.Destroy(meshFilter);
                    dispObj_.SetMeshFilter(null);
                }
                GameObject gameObject = dispObj_.GetGameObject();
                if (gameObject != null) {
                    // Object.Destroy takes effect at the end of the frame, but the references are
                    // cleared now so this Obj no longer uses them.
                    Object.Destroy(gameObject);
                    dispObj_.SetGameObject(null);
                    dispObj_.SetTransform(null);
                }

                dispObj_ = null;
            }
        }

        public int GetCellNum() {
            return cellNum_;
        }

        /// <summary>
        /// Setting animNo_ to -1 switches SetupDisp to fixed-cell mode; a later SetAnimNo with an
        /// index of zero or more switches back without restarting that animation.
        /// </summary>
        public void SetCellNo(int cellNo) {
            cellNo_ = cellNo;
            animNo_ = -1;
        }

        public int GetCellNo() {
            return cellNo_;
        }

        public int GetAnimNum() {
            return animNum_;
        }

        public void SetAnimNo(int animNo) {
            animNo_ = animNo;
        }

        public int GetAnimNo() {
            return animNo_;
        }

        /// <summary>
        /// An index outside 0..animNum_-1, including the -1 of fixed-cell mode, is ignored.
        /// </summary>
        public void RestartCellAnim() {
            if (animNo_ >= 0 && animNo_ < animNum_) {
                animInfoList_[animNo_].curKeyNo = 0;
                animInfoList_[animNo_].curFrame = 0;
            }
        }

        /// <summary>
        /// Moves curFrame by frame, which may be negative, wraps it into 0 up to the loop length
        /// (the last key's running end frame), then picks the key. With ends 4, 6, 12, curFrame 10
        /// ticked by 5 becomes 15, wraps to 3, and selects key 0.
        /// </summary>
        public void TickCellAnim(int frame) {
            if (animNo_ >= 0 && animNo_ < animNum_) {

                int totalKeys = animInfoList_[animNo_].keyNum;

                // A frame of zero leaves curFrame as is and only recomputes curKeyNo below.
                animInfoList_[animNo_].curFrame += frame;
                if (frame > 0) {
                    if (totalKeys > 0) {
                        UAS_UCE_ANIM_KEY lastKey = animInfoList_[animNo_].keyList[totalKeys-1];
                        // With a loop length of zero no wrapping is done and curFrame keeps its
                        // sum.
                        if (lastKey.WaitFrames > 0) {
                            while (animInfoList_[animNo_].curFrame >= lastKey.WaitFrames) {
                                animInfoList_[animNo_].curFrame -= lastKey.WaitFrames;
                            }
                        }
                    }
                } else if (frame < 0) {
                    if (totalKeys > 0) {
                        UAS_UCE_ANIM_KEY lastKey = animInfoList_[animNo_].keyList[totalKeys-1];
                        if (lastKey.WaitFrames > 0) {
                            while (animInfoList_[animNo_].curFrame < 0) {
                                animInfoList_[animNo_].curFrame += lastKey.WaitFrames;
                            }
                        }
                    }
                }
                // Key N is chosen once curFrame reaches key N-1's end frame, and the scan stops at
                // the first end not reached; with ends 4, 6, 12 and curFrame 5, key 1 is chosen.
                animInfoList_[animNo_].curKeyNo = 0;
                for (int keyN = 1;keyN < totalKeys;keyN++) {
                    UAS_UCE_ANIM_KEY s_key = animInfoList_[animNo_].keyList[keyN-1];
                    if (animInfoList_[animNo_].curFrame >= s_key.WaitFrames) {
                        animInfoList_[animNo_].curKeyNo = keyN;
                    } else {
                        break;
                    }
                }
            }
        }

        public void SetDisp(bool isDisp) {
            SetDisp(isDisp, false);
        }

        /// <summary>
        /// Without isImmediately the flag is applied at the next Update, where SetupDisp sets the
        /// renderer's enabled state.
        /// </summary>
        public void SetDisp(bool isDisp, bool isImmediately) {
            isDisp_ = isDisp;
            if (isImmediately && dispObj_ != null) {
                dispObj_.GetMeshRenderer().enabled = isDisp_;
            }
        }

        public bool IsDisp() {
            return isDisp_;
        }

        public void SetPos(Vector3 pos) {
            pos_ = pos;
        }

        public Vector3 GetPos() {
            return pos_;
        }

        public void SetScale(Vector2 scale) {
            scale_ = scale;
        }

        public Vector2 GetScale() {
            return scale_;
        }

        /// <summary>
        /// The interval is stored and compared in the MeshBuf cache, so changing it triggers a mesh
        /// rebuild.
        /// </summary>
        public void SetOBJInterval(float interval) {
            interval_ = interval;
        }

        public float GetOBJInterval() {
            return interval_;
        }

        /// <summary>
        /// The collider shares the display mesh; SetupCollider reassigns it after every rebuild so
        /// it follows the new geometry.
        /// </summary>
        public void AddCollider() {
            if ((dispObj_ != null) && (GetCollider() == null)) {
                GameObject gameObject = dispObj_.GetGameObject();
                MeshFilter meshFilter = dispObj_.GetMeshFilter();
                MeshCollider collider = gameObject.AddComponent<MeshCollider>();
                collider.sharedMesh = meshFilter.mesh;
                dispObj_.SetMeshCollider(collider);
            }
        }

        public void DeleteCollider() {
            if ((dispObj_ != null) && (GetCollider() != null)) {
                Object.Destroy(GetCollider());
                dispObj_.SetMeshCollider(null);
            }
        }

        public MeshCollider GetCollider() {
            if (dispObj_ != null) {
                return dispObj_.GetMeshCollider();
            }
            return null;
        }

        public GameObject GetGameObject() {
            if (dispObj_ != null) {
                return dispObj_.GetGameObject();
            }
            return null;
        }

        public void SetParentGameObject(GameObject parentObj) {
            if (dispObj_ != null) {
                dispObj_.GetTransform().parent = (parentObj != null) ? parentObj.transform : null;
            }
        }

        /// <summary>
        /// Defaults after a load: animNo_ 0 plays the first animation, so an asset with no
        /// animations shows nothing until SetCellNo is called.
        /// </summary>
        private void InitParam() {
            cellNum_ = 0;
            cellNo_ = 0;
            animNum_ = 0;
            animNo_ = 0;
            isDisp_ = true;
            pos_ = Vector3.zero;
            scale_ = Vector2.one;
            interval_ = 0.0001f;
        }

        /// <summary>
        /// Picks the cell from the current animation key, together with that key's translation,
        /// rotation and scale, or from cellNo_ in fixed-cell mode; then repositions the transform
        /// and rebuilds the mesh if needed.
        /// </summary>
        private void SetupDisp() {
            int cellNo = -1;
            Vector2 animTranslate = Vector2.zero;
            float animRot = 0f;
            Vector2 animScale = Vector2.one;
            if (animNo_ >= 0) {
                if (animNum_ > 0 && animNo_ >= 0 && animNo_ < animNum_) {
                    AnimInfo aInfo = animInfoList_[animNo_];
                    if (aInfo.keyNum > 0 && aInfo.curKeyNo >= 0 && aInfo.curKeyNo < aInfo.keyNum) {
                        UAS_UCE_ANIM_KEY key = aInfo.keyList[aInfo.curKeyNo];
                        // A key whose CellIndex is outside the loaded cells leaves cellNo at -1,
                        // and the mesh is cleared below.
                        if (cellNum_ > 0 && key.CellIndex < cellNum_) {
                            cellNo = key.CellIndex;
                            animTranslate.x = key.CellTranslocateX;
                            animTranslate.y = key.CellTranslocateY;
                            animRot = key.CellAffineParamRot;
                            animScale.x = key.CellAffineParamScaleX;
                            animScale.y = key.CellAffineParamScaleY;
                        }
                    }
                }
            } else {
                if (cellNum_ > 0 && cellNo_ >= 0 && cellNo_ < cellNum_) {
                    cellNo = cellNo_;
                }
            }
            Mesh mesh = dispObj_.GetMesh();
            // Clearing the cache as well ensures the next valid cell is rebuilt rather than
            // matched against stale geometry.
            if (cellNo < 0) {
                mesh.Clear();
                meshBuf_.CacheCellNo(-1);
                return;
            }
            // When hidden, the method returns before the position and mesh are updated, so the
            // cache and mesh keep their previous contents.
            MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();
            bool isDisp = IsDisp();
            meshRenderer.enabled = isDisp;
            if (!isDisp) {
                return;
            }
            Vector3 pos = GetPos();
            Vector2 scale = GetScale();
            float interval = GetOBJInterval();
            // The key's translation moves only the transform, not the vertices, so
            // translation-only changes never rebuild the mesh; z comes from pos alone.
            dispObj_.GetTransform().localPosition = new Vector3(pos.x + animTranslate.x, pos.y + animTranslate.y, pos.z);
            if (!meshBuf_.IsCellNoEqualToCache(cellNo) || !meshBuf_.IsParamEqualToCache(scale, interval, animRot, animScale)) {
                Material mat = meshRenderer.sharedMaterial;
                Vector2 size;
                // Texture size in pixels, used to turn each OAM piece's pixel position in the
                // texture into UV coordinates.
                size.x = mat.mainTexture.width;
                size.y = mat.mainTexture.height;
                UAS_UCE_CELL_PRIM cellPr;
                int readPos = (int)cellInfoList_[cellNo].cellPrimOfs;
                cellPr = new UAS_UCE_CELL_PRIM(asset_.bytes, readPos);
                int oamObjs = (int)cellPr.OBJs;
                // Keeps writes within the buffers sized by oamMax in LoadShare.
                if (oamObjs > meshBuf_.oamMax) {
                    oamObjs = meshBuf_.oamMax;
                }
                readPos += UAS_UCE_CELL_PRIM.SizeOf;
                // Records are read in reverse order, so the cell's last OAM record becomes quad 0
                // and its first becomes the last quad in the triangle list.
                for (int oamN = 0; oamN < oamObjs; oamN++) {
                    int vtxTop = 4 * (oamN + 0);
                    int oamReadOrder = (oamObjs-1) - oamN;
                    int oamReadPos = readPos + (UAS_UCE_CELL_OAM.SizeOf * oamReadOrder);
                    UAS_UCE_CELL_OAM cellOam = new UAS_UCE_CELL_OAM(asset_.bytes, oamReadPos);
                    Vector2 oamPos;
                    oamPos.x = cellOam.PositionX;
                    oamPos.y = cellOam.PositionY;
                    Vector2 oamSize;
                    oamSize.x = cellOam.SizeX;
                    oamSize.y = cellOam.SizeY;
                    Vector2 oamCharPos;
                    oamCharPos.x = cellOam.CharPositionX;
                    oamCharPos.y = cellOam.CharPositionY;
                    Vector2 rotTopLeft;
                    Vector2 rotBottomLeft;
                    Vector2 rotBottomRight;
                    Vector2 rotTopRight;
                    Vector2 posTopLeft;
                    // Y is negated so larger asset y moves pieces down in Unity's y-up space; a
                    // piece at (8,4) of size 16x16 with scale 1 spans x 8 to 24 and y -4 to -20.
                    posTopLeft.x = oamPos.x * scale.x;
                    posTopLeft.y = oamPos.y * -scale.y;
                    Vector2 posBottomRight;
                    posBottomRight.x = (oamPos.x + oamSize.x) * scale.x;
                    posBottomRight.y = (oamPos.y + oamSize.y) * -scale.y;
                    // Rotates each corner by -animRot degrees about the cell origin, not the piece
                    // centre; with animRot 90 the point (24,-4) becomes (-4,-24).
                    if (animRot != 0f) {
                        float animRotRad = animRot * Mathf.PI / 180f;
                        float animRotDcos = Mathf.Cos(-animRotRad);
                        float animRotDsin = Mathf.Sin(-animRotRad);
                        rotTopLeft.x = (animRotDcos * posTopLeft.x) - (animRotDsin * posBottomRight.y);
                        rotTopLeft.y = (animRotDsin * posTopLeft.x) + (animRotDcos * posBottomRight.y);
                        rotBottomLeft.x = (animRotDcos * posTopLeft.x) - (animRotDsin * posTopLeft.y);
                        rotBottomLeft.y = (animRotDsin * posTopLeft.x) + (animRotDcos * posTopLeft.y);
                        rotBottomRight.x = (animRotDcos * posBottomRight.x) - (animRotDsin * posBottomRight.y);
                        rotBottomRight.y = (animRotDsin * posBottomRight.x) + (animRotDcos * posBottomRight.y);
                        rotTopRight.x = (animRotDcos * posBottomRight.x) - (animRotDsin * posTopLeft.y);
                        rotTopRight.y = (animRotDsin * posBottomRight.x) + (animRotDcos * posTopLeft.y);
                    } else {
                        rotTopLeft = new Vector2(posTopLeft.x, posBottomRight.y);
                        rotBottomLeft = new Vector2(posTopLeft.x, posTopLeft.y);
                        rotBottomRight = new Vector2(posBottomRight.x, posBottomRight.y);
                        rotTopRight = new Vector2(posBottomRight.x, posTopLeft.y);
                    }
                    // Animation scale is applied after rotation along the mesh's x and y axes; a
                    // factor of exactly 1 is skipped.
                    if (animScale.x != 1f) {
                        rotTopLeft.x *= animScale.x;
                        rotBottomLeft.x *= animScale.x;
                        rotBottomRight.x *= animScale.x;
                        rotTopRight.x *= animScale.x;
                    }
                    if (animScale.y != 1f) {
                        rotTopLeft.y *= animScale.y;
                        rotBottomLeft.y *= animScale.y;
                        rotBottomRight.y *= animScale.y;
                        rotTopRight.y *= animScale.y;
                    }

                    Vector2 uvLeft, uvRight;
                    // HFlip swaps the left and right U values, and VFlip swaps top and bottom V; V
                    // is 1 minus pixel over height because texture V runs upward, so char y 0 and
                    // size 16 on a 128-high texture give V 1 and 0.875.
                    if (cellOam.HFlip != 0) {
                        uvLeft.x = (oamCharPos.x + oamSize.x) / size.x;
                        uvRight.x = oamCharPos.x / size.x;
                    } else {
                        uvLeft.x = oamCharPos.x / size.x;
                        uvRight.x = (oamCharPos.x + oamSize.x) / size.x;
                    }
                    Vector2 uvTop, uvBottom;
                    if (cellOam.VFlip != 0) {
                        uvTop.y = 1f - ((oamCharPos.y + oamSize.y) / size.y);
                        uvBottom.y = 1f - (oamCharPos.y / size.y);
                    } else {
                        uvTop.y = 1f - (oamCharPos.y / size.y);
                        uvBottom.y = 1f - ((oamCharPos.y + oamSize.y) / size.y);
                    }
                    meshBuf_.vertices[vtxTop+0] = new Vector3(rotTopLeft.x, rotTopLeft.y, 0);
                    meshBuf_.vertices[vtxTop+1] = new Vector3(rotBottomLeft.x, rotBottomLeft.y, 0);
                    meshBuf_.vertices[vtxTop+2] = new Vector3(rotBottomRight.x, rotBottomRight.y, 0);
                    meshBuf_.vertices[vtxTop+3] = new Vector3(rotTopRight.x, rotTopRight.y, 0);

                    // Each vertex gets the UV of the same corner, so flips come out of the UV
                    // swaps above without reordering vertices.
                    meshBuf_.uv[vtxTop+0] = new Vector2(uvLeft.x, uvBottom.y);
                    meshBuf_.uv[vtxTop+1] = new Vector2(uvLeft.x, uvTop.y);
                    meshBuf_.uv[vtxTop+2] = new Vector2(uvRight.x, uvBottom.y);
                    meshBuf_.uv[vtxTop+3] = new Vector2(uvRight.x, uvTop.y);

                    for (int vtxN = 0;vtxN < 4;vtxN++) {
                        meshBuf_.colors[vtxTop+vtxN] = Color.white;
                    }
                }
                // Two triangles per quad, (0,1,2) and (2,1,3), both using the vertex order written
                // above.
                for (int oamN = 0; oamN < oamObjs; oamN++) {
                    int triTop = 6 * (oamN + 0);
                    int vtxTop = 4 * (oamN + 0);
                    meshBuf_.triangles[triTop+0] = vtxTop+0;
                    meshBuf_.triangles[triTop+1] = vtxTop+1;
                    meshBuf_.triangles[triTop+2] = vtxTop+2;
                    meshBuf_.triangles[triTop+3] = vtxTop+2;
                    meshBuf_.triangles[triTop+4] = vtxTop+1;
                    meshBuf_.triangles[triTop+5] = vtxTop+3;
                }
                meshBuf_.oamNum = oamObjs;
                meshBuf_.CacheCellNo(cellNo);
                meshBuf_.CacheParam(scale, interval, animRot, animScale);
                // Copies into arrays of the exact size because Mesh takes the whole array; the
                // oamMax-sized buffers would carry quads left over from a larger cell.
                Vector3[] vertices = new Vector3[4 * oamObjs];
                Vector2[] uv = new Vector2[4 * oamObjs];
                Color[] colors = new Color[4 * oamObjs];
                int[] triangles = new int[6 * oamObjs];
                System.Array.Copy(meshBuf_.vertices, vertices, 4 * oamObjs);
                System.Array.Copy(meshBuf_.uv, uv, 4 * oamObjs);
                System.Array.Copy(meshBuf_.colors, colors, 4 * oamObjs);
                System.Array.Copy(meshBuf_.triangles, triangles, 6 * oamObjs);
                // Clearing first drops the old triangle indices, which could point past a new,
                // shorter vertex array.
                mesh.Clear();
                mesh.vertices = vertices;
                mesh.uv = uv;
                mesh.colors = colors;
                mesh.triangles = triangles;
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                mesh.Optimize();
                mesh.MarkDynamic();
                // Keeps an attached collider in step with the geometry just written.
                SetupCollider();
            }
        }

        private void SetupCollider() {
            if (dispObj_ != null) {
                MeshCollider collider = dispObj_.GetMeshCollider();
                if (collider != null) {
                    MeshFilter meshFilter = dispObj_.GetMeshFilter();
                    // Setting null first makes the reassignment take effect even though it is the
                    // same Mesh object.
                    collider.sharedMesh = null;
                    collider.sharedMesh = meshFilter.mesh;
                }
            }
        }

        /// <summary>
        /// When the header's FormatID matches, at least two blocks and both the cell and link
        /// blocks are required; a header with a different FormatID returns true without these
        /// checks.
        /// </summary>
        private bool CheckFormat() {
            NNS_FILE_HEADER hdr = new NNS_FILE_HEADER(asset_.bytes, 0);
            if (hdr.FormatID == UASHEAD_TYPE_UCE) {
                if (hdr.DataBlocks >= 2) {
                    if (SearchBlock(0, UCELHEAD_TYPE) == -1 ||
                     SearchBlock(0, LNKHEAD_TYPE) == -1) {
                        return false;
                    }
                } else {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the blocks after the file header and returns the absolute offset of the first
        /// block whose type matches, or -1; each block size is rounded up to a multiple of 4, so a
        /// BlockSize of 13 advances 16.
        /// </summary>
        private int SearchBlock(int startPos, uint dwBlockType) {
            NNS_FILE_HEADER hdr = new NNS_FILE_HEADER(asset_.bytes, startPos);
            NNS_COMMON_HEADER ch;
            int readPos = NNS_FILE_HEADER.SizeOf;
            for (int n = 0; n < hdr.DataBlocks; n++) {
                ch = new NNS_COMMON_HEADER(asset_.bytes, startPos + readPos);
                if (ch.BlockType == dwBlockType) {
                    return startPos + readPos;
                }
                readPos += (((int)(ch.BlockSize)) + 4 - 1) & (~(4-1));
                // Stops before reading a block header at or past the end of the asset data.
                if (readPos >= assetDataSize_) {
                    return -1;
                }
            }
            return -1;
        }
    }
}
