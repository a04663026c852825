/*
 * Lays out text from a bitmap-font atlas as Unity meshes, with inline tags for rotation, vertical
 * alignment, size, colors, outlines and links. LoadShare builds a GameObject whose own mesh draws
 * the glyphs and whose Edge_ and Link_ children draw outlines and link bars. DrawString* lays SJIS
 * bytes out at once, while ReserveDrawString* stores them for UpdateDrawString to lay out in
 * steps. Both paths end in DrawStringSjisWithIndex, which fills meshBuf_ with per-glyph records,
 * link rectangles and cursor bounds. Update then calls SetupDisp, which rebuilds the meshes only
 * when the records or the color and highlight inputs have changed. Size queries rerun the layout
 * on a null-draw clone.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using System.Linq;

namespace solritor
{
  /// <summary>
  /// The constructor leaves an instance empty, and Load or LoadShare must run before Update,
  /// SetLayer or any drawing can show something, because those paths use dispObj_ and the edge and
  /// link child components that only LoadShare creates. Glyph records grow in steps of 32 up to
  /// 4096 and link records in steps of 4 up to 16. None are allocated up front, since the *_INIT
  /// constants are zero.
  /// </summary>
  public class Font
  {
    /// <summary>初期メッシュバッファ最大数</summary>
    private const int MESH_MAX_INIT = 0;
    /// <summary>初期文字バッファ最大数</summary>
    private const int CHAR_MAX_INIT = 0;
    /// <summary>文字バッファ最大数を増加させる時の単位</summary>
    private const int CHAR_MAX_INC_UNIT = 32;
    /// <summary>文字バッファ最大数制限</summary>
    private const int CHAR_MAX_LIMIT = 4 * 1024;
    /// <summary>初期リンクバッファ最大数</summary>
    private const int LINK_MAX_INIT = 0;
    /// <summary>リンクバッファ最大数を増加させる時の単位</summary>
    private const int LINK_MAX_INC_UNIT = 4;
    /// <summary>リンクバッファ最大数制限</summary>
    private const int LINK_MAX_LIMIT = 16;
    /// <summary>ピッチ座標が有効ではない（0以下）時にデフォルト値として使用する描画ピッチ(x)</summary>
    private const float PITCH_X_DEFAULT = 32.0f;
    /// <summary>ピッチ座標が有効ではない（0以下）時にデフォルト値として使用する描画ピッチ(y)</summary>
    private const float PITCH_Y_DEFAULT = 32.0f;

    //
    // インスタンスメンバ変数
    //
    /// <summary>アトラスの共有の有無</summary>
    private bool isByShare_;
    /// <summary>描画オブジェクトインスタンス</summary>
    private DispObject dispObj_;
    /// <summary>アセットインスタンス(.bytes)</summary>
    private TextAsset asset_;
    /// <summary>アセットデータのバイトサイズ(.bytes)</summary>
    private int assetDataSize_;
    /// <summary>ビットマップフォントパーサー</summary>
    private FONT_CHAR_PRIM pfcp_ = new FONT_CHAR_PRIM();
    /// <summary>メッシュバッファ(動的更新用)</summary>
    private MeshBuf meshBuf_;
    /// <summary>表示ON/OFFフラグ</summary>
    private bool isDisp_;
    /// <summary>位置</summary>
    private Vector3 pos_;
    /// <summary>回転</summary>
    private Vector3 rot_;
    /// <summary>表示拡大率</summary>
    private Vector3 scale_;
    /// <summary>ペン移動ピッチ</summary>
    private Vector2 pitch_;
    /// <summary>カラー頂点</summary>
    private Color color_;
    /// <summary>エッジカラー頂点</summary>
    private Color edgeColor_;
    /// <summary>頂点カラー</summary>
    private Color vtxColor_;
    /// <summary>エッジフォント描画フラグ</summary>
    private bool isEdge_;
    /// <summary>複数行を許可しないフラグ(改行コードが出現したらそれ以上描画しない)</summary>
    private bool isOnlyOneLine_;
    /// <summary>描画情報計算のみで、実際のメッシュ作成などは行わないフラグ(サイズ計算などの時に使用)</summary>
    private bool isNullDraw_;
    /// <summary>現在の描画座標</summary>
    private Vector2 nowCur_;
    /// <summary>一連の描画で最小の描画座標</summary>
    private Vector2 minCur_;
    /// <summary>一連の描画で最大の描画座標</summary>
    private Vector2 maxCur_;
    /// <summary>順次描画用文字列(Sjis)</summary>
    private byte[] rsvStr_;
    /// <summary>順次描画用文字列のバイト位置</summary>
    private int rsvByteIndex_;
    /// <summary>順次描画用文字数インデックス</summary>
    private int rsvCharIndex_;
    /// <summary>順次描画用文字列のスタート座標(メッシュ生成中は固定位置)</summary>
    private Vector2 loc_;
    /// <summary>順次描画用文字列のスタート座標からの大きさ(文字幅*倍率)</summary>
    private Vector2 locDiff_;
    /// <summary>文字毎の表示時間(=0で同フレームに１文字)</summary>
    private int dispWait_;
    /// <summary>文字毎の表示タイマー</summary>
    private int dispTimer_;
    /// <summary>縁取りメッシュを描画するためのゲームオブジェクト</summary>
    private GameObject edgeObj_;
    /// <summary>縁取りメッシュ描画用のメッシュフィルタ</summary>
    private MeshFilter edgeMeshFilter_;
    /// <summary>縁取りメッシュ描画用のマテリアル</summary>
    private MeshRenderer edgeMeshRenderer_;
    /// <summary>リンク判別部分のメッシュを描画するためのゲームオブジェクト</summary>
    private GameObject linkObj_;
    /// <summary>リンク判別部分のメッシュ描画用のメッシュフィルタ</summary>
    private MeshFilter linkMeshFilter_;
    /// <summary>リンク判別部分のメッシュ描画用のマテリアル</summary>
    private MeshRenderer linkMeshRenderer_;
    /// <summary>リンク判別部分のソース座標</summary>
    private Vector2 linkSrcPos_;
    /// <summary>リンク判別部分のソースサイズ</summary>
    private Vector2 linkSrcSize_;
    /// <summary>現在操作中のリンクインデックス</summary>
    private int linkOpeIndex_;

    //
    // クラス定数
    //
    /// <summary>デフォルト縁取り色(non-edgeマテリアル時のメッシュバッファ用)</summary>
    private static Color noEdgeColor_ = new Color(1, 1, 1, 0);
    /// <summary>デフォルトリンク色(non-linkマテリアル時のメッシュバッファ用)</summary>
    private static Color noLinkColor_ = new Color(1, 1, 1, 0);
    /// <summary>リンクOFF表示色</summary>
    private static Color linkOffColor_ = FontColor.GetColorByName("MediumBlue");
    /// <summary>リンクON表示色</summary>
    private static Color linkOnColor_ = FontColor.GetColorByName("DimGray");

    //
    // 列挙子
    //
    /// <summary>縦位置合わせ タグ=alignv</summary>
    private enum CharAlignV
    {
      /// <summary>
      /// Default aliases Center, which is also what an alignv end tag or an unknown alignv value
      /// restores.
      /// </summary>
      Top, Center, Bottom, Default = Center,
    }
    /// <summary>文字回転 タグ=rotation</summary>
    private enum CharRot
    {
      /// <summary>
      /// None draws the atlas cell upright. SetupDisp builds every other value by permuting which
      /// quad corner each fixed UV corner lands on, not by transforming vertices.
      /// </summary>
      None,
      Left,
      Right,
      /// <summary>
      /// Half turns the glyph 180 degrees, while HFlip and VFlip mirror it; the rotation tag values
      /// half, hflip and vflip select them.
      /// </summary>
      Half,
      HFlip,
      VFlip,
    }

    /// <summary>描画文字単位</summary>
    private struct CharInfo
    {
      /// <summary>描画座標左上</summary>
      public Vector2 dstPos;
      /// <summary>描画サイズ</summary>
      public Vector2 dstSize;
      /// <summary>読み込みソース座標左上</summary>
      public Vector2 srcPos;
      /// <summary>読み込みソースサイズ</summary>
      public Vector2 srcSize;
      /// <summary>文字回転度数</summary>
      public CharRot charRot;
      /// <summary>文字単位の頂点カラー</summary>
      public Color charColor;
      /// <summary>文字単位の縁取り頂点カラー</summary>
      public Color charEdgeColor;
      /// <summary>文字単位の縁取り頂点カラー有無 -1:マテリアルカラー, 0:縁無, 1:縁有り(文字単位の縁取り頂点カラー)</summary>
      public int isCharEdge;
      /// <summary>文字とリンクの紐付き -1:リンクなし, 0以上:LinkInfo配列の添え字</summary>
      public int charLinkIndex;
    }

    /// <summary>メッシュバッファ</summary>
    struct MeshBuf
    {
      /// <summary>３次元座標</summary>
      public Vector3[] vertices;
      /// <summary>ＵＶ座標</summary>
      public Vector2[] uv;
      /// <summary>リンク判別用ＵＶ座標</summary>
      public Vector2[] linkUv;
      /// <summary>頂点カラー</summary>
      public Color[] colors;
      /// <summary>エッジ頂点カラー</summary>
      public Color[] edgeColors;
      /// <summary>リンク判別用頂点カラー</summary>
      public Color[] linkColors;
      /// <summary>頂点の結線情報</summary>
      public int[] triangles;
      /// <summary>描画文字単位のバッファ配列</summary>
      public CharInfo[] charInfoes;
      /// <summary>リンク情報単位のバッファ配列</summary>
      public LinkInfo[] linkInfoes;
      /// <summary>メッシュバッファ最大数(文字単位。頂点数はこの4倍)</summary>
      public int meshMax;
      /// <summary>文字数バッファ最大数</summary>
      public int charMax;
      /// <summary>現在の文字数(=描画文字列の文字数)</summary>
      public int charNum;
      /// <summary>リンク数バッファ最大数</summary>
      public int linkMax;
      /// <summary>現在のリンク数(=linkタグの出現回数)</summary>
      public int linkNum;
      /// <summary>現在操作中のリンクインデックス</summary>
      public int linkOpeIndex;
      /// <summary>メッシュがキャッシュされているかのフラグ</summary>
      public bool isMeshCached;
      /// <summary>文字バッファがキャッシュされているかのフラグ</summary>
      public bool isCharCached;

      //
      // Meshキャッシュ用パラメータ
      //
      /// <summary>頂点カラー</summary>
      public Color color;
      /// <summary>エッジ頂点カラー</summary>
      public Color edgeColor;
      /// <summary>頂点カラー</summary>
      public Color vtxColor;
      /// <summary>エッジ描画フラグ</summary>
      public bool isEdge;

      /// <summary>
      /// Sets every array to null and every count to zero, so the next draw regrows the buffers
      /// from empty. linkOpeIndex goes to -1, and the cache parameters return to the same white,
      /// black, white and false values that InitParam gives the Font fields.
      /// </summary>
      public void Clear()
      {
        vertices = null;
        uv = null;
        linkUv = null;
        colors = null;
        edgeColors = null;
        linkColors = null;
        triangles = null;
        charInfoes = null;
        linkInfoes = null;
        meshMax = 0;
        charMax = 0;
        charNum = 0;
        linkMax = 0;
        linkNum = 0;
        linkOpeIndex = -1;
        isMeshCached = false;
        isCharCached = false;
        color = Color.white;
        edgeColor = Color.black;
        vtxColor = Color.white;
        isEdge = false;
      }

      /// <summary>キャッシュするパラメータをセットする</summary>
      /// <param name="_color"></param>
      /// <param name="_edgeColor"></param>
      /// <param name="_vtxColor"></param>
      /// <param name="_isEdge"></param>
      public void CacheParam(Color _color, Color _edgeColor, Color _vtxColor, bool _isEdge, int _linkOpeIndex)
      {
        // SetupDisp calls this right after a rebuild, so these values describe the colors now
        // baked into colors, edgeColors and linkColors.
        color = _color;
        edgeColor = _edgeColor;
        vtxColor = _vtxColor;
        isEdge = _isEdge;
        linkOpeIndex = _linkOpeIndex;
      }

      /// <summary>パラメータがキャッシュされているものと等しいか</summary>
      /// <param name="_color"></param>
      /// <param name="_edgeColor"></param>
      /// <param name="_vtxColor"></param>
      /// <param name="_isEdge"></param>
      /// <returns>等しい場合にtrue</returns>
      public bool IsParamEqualToCache(Color _color, Color _edgeColor, Color _vtxColor, bool _isEdge, int _linkOpeIndex)
      {
        // Uses exact equality of the Color structs. Any change to the Font's color, edge color,
        // vertex color, edge flag or highlighted link index, however small, forces a rebuild.
        // Changes to the glyph content are tracked separately through isMeshCached.
        return (
          _color == color &&
          _edgeColor == edgeColor &&
          _vtxColor == vtxColor &&
          _isEdge == isEdge &&
          _linkOpeIndex == linkOpeIndex
        );
      }
    }

    /// <summary>
    /// The link tag handling in DrawStringSjisWithIndex fills this. rect is in the same layout
    /// space as CharInfo.dstPos, with y growing downward and before SetupDisp negates y, so a
    /// caller comparing it with a point needs that space.
    /// </summary>
    public struct LinkInfo
    {
      /// <summary>リンク先URL</summary>
      public string url;
      /// <summary>リンク範囲のバウンディング矩形</summary>
      public Rect rect;
    }

    /// <summary>コンストラクタ</summary>
    public Font()
    {
      // メンバ変数初期化
      Init();
    }

    /// <summary>インスタンスの複製</summary>
    /// <returns>複製したインスタンス</returns>
    public Font Clone()
    {
      // Copies every field by assignment. The clone refers to the same DispObject, GameObjects,
      // renderers, asset and glyph parser as this instance. isByShare_ is not copied and stays
      // false from Init.
      Font f = new Font();
      f.dispObj_       = this.dispObj_;
      f.asset_         = this.asset_;
      f.assetDataSize_ = this.assetDataSize_;
      f.pfcp_          = this.pfcp_;
      // MeshBuf is a struct, so its counts and flags are copied while its arrays stay shared.
      // Reassigning a field on the clone's copy, as GetStringDrawSizeSjis does with linkInfoes,
      // leaves this instance untouched, but writes into a shared array reach both.
      f.meshBuf_       = this.meshBuf_;
      f.isDisp_        = this.isDisp_;
      f.pos_           = this.pos_;
      f.rot_           = this.rot_;
      f.scale_         = this.scale_;
      f.pitch_         = this.pitch_;
      f.color_         = this.color_;
      f.edgeColor_     = this.edgeColor_;
      f.vtxColor_      = this.vtxColor_;
      f.nowCur_        = this.nowCur_;
      f.minCur_        = this.minCur_;
      f.maxCur_        = this.maxCur_;
      f.isEdge_        = this.isEdge_;
      f.isOnlyOneLine_ = this.isOnlyOneLine_;
      f.isNullDraw_    = this.isNullDraw_;
      f.rsvStr_        = this.rsvStr_;
      f.rsvByteIndex_  = this.rsvByteIndex_;
      f.rsvCharIndex_  = this.rsvCharIndex_;
      f.loc_           = this.loc_;
      f.locDiff_       = this.locDiff_;
      f.dispWait_      = this.dispWait_;
      f.dispTimer_     = this.dispTimer_;
      f.edgeObj_       = this.edgeObj_;
      f.edgeMeshFilter_  = this.edgeMeshFilter_;
      f.edgeMeshRenderer_ = this.edgeMeshRenderer_;
      f.linkObj_       = this.linkObj_;
      f.linkMeshFilter_  = this.linkMeshFilter_;
      f.linkMeshRenderer_ = this.linkMeshRenderer_;
      f.linkSrcPos_    = this.linkSrcPos_;
      f.linkSrcSize_   = this.linkSrcSize_;
      f.linkOpeIndex_  = this.linkOpeIndex_;
      return f;
    }

    /// <summary>破棄可能状態</summary>
    /// <remarks>
    /// MonoBehavirourを継承し、かつ、HOT再ロードの対象になるスクリプトから呼ばれることを想定。
    /// ・デストラクタで行っていること- バッファ開放
    /// のみだが、HOT再ロードの影響で、バッファ開放されていないのにデストラクタが
    /// 呼ばれない場合がある回避策として本メソッドを用意する。
    /// </remarks>
    public void PreDestroy()
    {
      // Goes through Term to Unload, which destroys the GameObject tree and, unless they are
      // shared, the materials. Afterwards Update returns at once because dispObj_ is null.
      Term();
    }

    /// <summary>メンバ変数初期化</summary>
    private void Init()
    {
      // Only the constructor calls Init. LoadShare resets through Unload and InitParam instead and
      // sets isByShare_ itself.
      isByShare_ = false;
      dispObj_ = null;
      asset_ = null;
      assetDataSize_ = 0;
      meshBuf_.Clear();
      InitParam();
    }

    /// <summary>メンバ変数開放</summary>
    private void Term()
    {
      Unload();
    }

    /// <summary>更新処理</summary>
    public void Update()
    {
      // Update is the per-frame driver, and its order matters: visibility first, then one
      // sequential-display step, then the transform, then SetupDisp.
      if (dispObj_ == null)
      {
        return;
      }

      if (dispObj_.GetGameObject() != null)
      {
        // A hidden font deactivates its GameObject and also skips the sequential step, so reserved
        // text does not advance while isDisp_ is false.
        if (!isDisp_)
        {
          dispObj_.GetGameObject().SetActive(false);
          return;
        }
        dispObj_.GetGameObject().SetActive(true);
        // An inactive parent keeps this object inactive in the hierarchy even after
        // SetActive(true). In that case reserved text pauses as well and no mesh work is done.
        if (!dispObj_.GetGameObject().activeInHierarchy)
        {
          return;
        }
      }

      // 順次表示
      UpdateDrawString();

      // 描画トランスフォーム
      dispObj_.SetupTransformTRS(pos_, rot_, scale_, false);
      // SetupDisp repeats the SetActive call and returns early when there are no glyph records or
      // when the cache still matches.
      SetupDisp();
    }

    /// <summary>ビットマップフォント情報ロード</summary>
    /// <param name="cellPath"></param>
    /// <param name="texPath">フォントアトラス</param>
    /// <param name="dilatedTexPath">エッジフォントアトラス</param>
    public void Load(string cellPath, string texPath, string dilatedTexPath)
    {
      // Load is LoadShare without a donor font, so it creates its own three materials and loads
      // its own textures.
      LoadShare(cellPath, texPath, dilatedTexPath, null);
    }

    /// <summary>ビットマップフォント情報ロード - 共有</summary>
    /// <param name="cellPath"></param>
    /// <param name="texPath">フォントアトラス</param>
    /// <param name="dilatedTexPath">エッジフォントアトラス</param>
    public void LoadShare(string cellPath, string texPath, string dilatedTexPath, Font shareFont)
    {
      // アンロード
      Unload();
      // InitParam runs after Unload, so a reload also resets position, scale, colors, pitch,
      // flags, wait and any reserved text to their defaults. Callers must set them again after
      // each load.
      InitParam();

      // 共有
      isByShare_ = shareFont != null;

      // 描画オブジェクトインスタンス作成
      dispObj_ = new DispObject();
      // cellPath is used here only to name the objects. The hierarchy is one parent that holds the
      // glyph mesh, with two children, Edge_ and Link_, for the outline and link meshes.
      GameObject go = new GameObject("Font_" + cellPath);
      dispObj_.SetGameObject(go);
      dispObj_.SetTransform(go.transform);
      edgeObj_ = new GameObject("Edge_" + cellPath);
      edgeObj_.transform.parent = go.transform;
      // Both children sit 0.001 units along -z from the glyph mesh, so their quads, which reuse
      // the same vertex positions, are not coplanar with it.
      edgeObj_.transform.localPosition = new Vector3(0.0f, 0.0f, -0.001f);
      linkObj_ = new GameObject("Link_" + cellPath);
      linkObj_.transform.parent = go.transform;
      linkObj_.transform.localPosition = new Vector3(0.0f, 0.0f, -0.001f);

      // メッシュフィルター作成
      MeshFilter mf = go.AddComponent<MeshFilter>();
      // Each of the three filters gets its own new Mesh. SetupDisp fills these meshes and Unload
      // destroys them.
      mf.mesh = new Mesh();
      dispObj_.SetMesh(mf.mesh);
      dispObj_.SetMeshFilter(mf);
      edgeMeshFilter_ = edgeObj_.AddComponent<MeshFilter>();
      edgeMeshFilter_.mesh = new Mesh();
      linkMeshFilter_ = linkObj_.AddComponent<MeshFilter>();
      linkMeshFilter_.mesh = new Mesh();

      // マテリアル作成
      MeshRenderer renderer = go.AddComponent<MeshRenderer>();
      edgeMeshRenderer_ = edgeObj_.AddComponent<MeshRenderer>();
      linkMeshRenderer_ = linkObj_.AddComponent<MeshRenderer>();
      // With a donor font, the three sharedMaterials, and so the donor's atlas textures, are
      // reused as they are, and isByShare_ makes Unload leave them alive. The donor must already
      // be loaded, because its dispObj_ and renderers are dereferenced here.
      if (shareFont != null)
      {
        renderer.sharedMaterial         = shareFont.dispObj_.GetMeshRenderer().sharedMaterial;
        edgeMeshRenderer_.sharedMaterial = shareFont.edgeMeshRenderer_.sharedMaterial;
        linkMeshRenderer_.sharedMaterial = shareFont.linkMeshRenderer_.sharedMaterial;
      }
      else
      {
        // The edge and link materials use the same shader as the glyph material; only the texture
        // assigned below differs.
        renderer.sharedMaterial = new Material(Shader.Find("Custom/FontTex_VtxColor"));
        renderer.sharedMaterial.color = Color.white;
        edgeMeshRenderer_.sharedMaterial = new Material(Shader.Find("Custom/FontTex_VtxColor"));
        edgeMeshRenderer_.sharedMaterial.color = Color.white;
        linkMeshRenderer_.sharedMaterial = new Material(Shader.Find("Custom/FontTex_VtxColor"));
        linkMeshRenderer_.sharedMaterial.color = Color.white;
      }
      dispObj_.SetMeshRenderer(renderer);

      // セル情報ロード
      asset_ = Resources.Load(cellPath) as TextAsset;
      // The cell bytes go to pfcp_, whose SeekByCharCode lookups later supply each glyph's atlas
      // position and size. If cellPath does not load a TextAsset, asset_ is null and this line
      // throws.
      assetDataSize_ = asset_.bytes.Length;
      pfcp_.SetData(asset_.bytes);

      // マテリアル生成
      if (shareFont == null)
      {
        // Resources.Load takes paths without an extension, so everything from the last .png on is
        // cut off. For example, ui/font.png loads ui/font, and a path without .png is used
        // unchanged.
        string texPathLocalized = texPath;
        int p = texPathLocalized.LastIndexOf(".png");
        if (p >= 0)
        {
          texPathLocalized = texPathLocalized.Substring(0, p);
        }
        Material mtrl;
        mtrl = renderer.sharedMaterial;
        mtrl.mainTexture = Resources.Load(texPathLocalized) as Texture2D;
        mtrl.mainTexture.wrapMode = TextureWrapMode.Clamp;
        mtrl.mainTexture.filterMode = FilterMode.Bilinear;
        // The link material gets the regular glyph atlas, because the link bar samples the
        // underscore cell from it.
        mtrl = linkMeshRenderer_.sharedMaterial;
        mtrl.mainTexture = Resources.Load(texPathLocalized) as Texture2D;
        mtrl.mainTexture.wrapMode = TextureWrapMode.Clamp;
        mtrl.mainTexture.filterMode = FilterMode.Bilinear;

        string dilatedTexPathLocalized = dilatedTexPath;
        p = dilatedTexPathLocalized.LastIndexOf(".png");
        if (p >= 0)
        {
          dilatedTexPathLocalized = dilatedTexPathLocalized.Substring(0, p);
        }
        // Only the edge material uses the dilated atlas. The edge mesh reuses the glyph UVs, which
        // are computed from the main texture's size and cells, so the dilated texture needs the
        // same size and cell layout.
        mtrl = edgeMeshRenderer_.sharedMaterial;
        mtrl.mainTexture = Resources.Load(dilatedTexPathLocalized) as Texture2D;
        mtrl.mainTexture.wrapMode = TextureWrapMode.Clamp;
        mtrl.mainTexture.filterMode = FilterMode.Bilinear;
      }

      // メッシュバッファ作成
      int meshMax = MESH_MAX_INIT;
      int charMax = CHAR_MAX_INIT;
      int linkMax = LINK_MAX_INIT;
      // With all three *_INIT constants at zero, none of these blocks allocates, and the buffers
      // start null with zero capacity.
      if (meshMax > 0)
      {
        meshBuf_.vertices = new Vector3[meshMax * 4];
        meshBuf_.uv = new Vector2[meshMax * 4];
        // linkUv and linkColors are not preallocated here. SetupDisp creates them only when at
        // least one glyph belongs to a link.
        meshBuf_.linkUv = null;
        meshBuf_.colors = new Color[meshMax * 4];
        meshBuf_.edgeColors = new Color[meshMax * 4];
        meshBuf_.linkColors = null;
        meshBuf_.triangles = new int[meshMax * 6];
      }
      if (charMax > 0)
      {
        meshBuf_.charInfoes = new CharInfo[charMax];
      }
      if (linkMax > 0)
      {
        meshBuf_.linkInfoes = new LinkInfo[linkMax];
      }
      meshBuf_.meshMax = meshMax;
      meshBuf_.charMax = charMax;
      meshBuf_.charNum = 0;
      meshBuf_.linkMax = linkMax;
      meshBuf_.linkNum = 0;
      meshBuf_.isMeshCached = false;
      meshBuf_.isCharCached = false;

      // リンク判別部分ＵＶ座標を算出
      linkSrcPos_ = Vector2.zero;
      linkSrcSize_ = Vector2.zero;
      // Character code 95 is the underscore. A strip of its cell a quarter of its width wide,
      // starting an eighth of the width in, is what the link mesh draws over every linked glyph.
      // For example, a cell 32 wide at x=100 gives a strip from x=104 to x=112.
      if (pfcp_.SeekByCharCode(95))  // '_'はダミーシンボル
      {
        linkSrcPos_.x = pfcp_.posX + pfcp_.sizeX * 0.125f;  // ダメージ表示エフェクト用の左右補正
        linkSrcPos_.y = pfcp_.posY;
        linkSrcSize_.x = pfcp_.sizeX * 0.25f;  // ダメージ表示エフェクト用の左右縮率
        linkSrcSize_.y = pfcp_.sizeY;
      }
      // -1 means no link is highlighted. SetupDisp compares each glyph's link index with
      // linkOpeIndex_ to choose between linkOnColor_ and linkOffColor_.
      linkOpeIndex_ = -1;
    }

    /// <summary>ビットマップフォント情報アンロード</summary>
    public void Unload()
    {
      // Each block below checks its object for null first, so Unload also runs on an instance that
      // never loaded, and a second call finds nothing left to release.
      meshBuf_.Clear();

      if (asset_ != null)
      {
        Resources.UnloadAsset(asset_);
        asset_ = null;
      }

      if (dispObj_ != null)
      {
        // マテリアル開放
        MeshRenderer renderer = dispObj_.GetMeshRenderer();
        if (renderer != null)
        {
          // Materials are destroyed only when this font created them. A font loaded with a donor
          // just detaches the donor's materials, so the donor keeps rendering.
          if (!isByShare_)
          {
            UnityEngine.Object.Destroy(renderer.sharedMaterial);
            UnityEngine.Object.Destroy(edgeMeshRenderer_.sharedMaterial);
            UnityEngine.Object.Destroy(linkMeshRenderer_.sharedMaterial);
          }
          renderer.sharedMaterial          = null;
          edgeMeshRenderer_.sharedMaterial = null;
          linkMeshRenderer_.sharedMaterial = null;
          UnityEngine.Object.Destroy(renderer);
          dispObj_.SetMeshRenderer(null);
          UnityEngine.Object.Destroy(edgeMeshRenderer_);
          edgeMeshRenderer_ = null;
          UnityEngine.Object.Destroy(linkMeshRenderer_);
          linkMeshRenderer_ = null;
        }

        // メッシュフィルター開放
        MeshFilter meshFilter = dispObj_.GetMeshFilter();
        if (meshFilter != null)
        {
          // The meshes are destroyed explicitly, because destroying a MeshFilter does not destroy
          // the Mesh it holds.
          UnityEngine.Object.Destroy(meshFilter.mesh);
          meshFilter.mesh = null;
          dispObj_.SetMesh(null);
          UnityEngine.Object.Destroy(meshFilter);
          dispObj_.SetMeshFilter(null);

          UnityEngine.Object.Destroy(edgeMeshFilter_.mesh);
          edgeMeshFilter_.mesh = null;
          UnityEngine.Object.Destroy(edgeMeshFilter_);
          edgeMeshFilter_ = null;
          UnityEngine.Object.Destroy(linkMeshFilter_.mesh);
          linkMeshFilter_.mesh = null;
          UnityEngine.Object.Destroy(linkMeshFilter_);
          linkMeshFilter_ = null;
        }

        // ゲームオブジェクト開放
        GameObject go = dispObj_.GetGameObject();
        if (go != null)
        {
          // Destroying the parent GameObject also removes the Edge_ and Link_ children.
          UnityEngine.Object.Destroy(go);
          dispObj_.SetGameObject(null);
          dispObj_.SetTransform(null);
        }

        // With dispObj_ null, Update returns at once and ClearTransform does nothing until the
        // next load.
        dispObj_ = null;
      }
    }

    /// <summary>描画オブジェクトを親オブジェクトに登録</summary>
    /// <param name="parentObj">登録する親オブジェクト</param>
    public void SetParentGameObject(GameObject parentObj)
    {
      if (dispObj_ != null)
      {
        // Reparenting also copies the parent's layer onto the glyph, edge and link objects, so
        // layer-based culling treats the text like its parent. Passing null detaches the text but
        // leaves its layer as it was.
        if (parentObj != null)
        {
          if (dispObj_.GetTransform() != null)
          {
            dispObj_.GetTransform().parent = parentObj.transform;
          }
          SetLayer(parentObj.layer);
        }
        else
        {
          if (dispObj_.GetTransform() != null)
          {
            dispObj_.GetTransform().parent = null;
          }
        }
      }
    }

    /// <summary>レイヤーをセット</summary>
    /// <param name="layer">レイヤー</param>
    public void SetLayer(int layer)
    {
      if (dispObj_.GetGameObject() != null)
      {
        dispObj_.GetGameObject().layer = layer;
      }
      if (edgeObj_ != null)
      {
        edgeObj_.layer = layer;
      }
      if (linkObj_ != null)
      {
        linkObj_.layer = layer;
      }
    }

    /// <summary>表示ON/OFFをセット</summary>
    /// <param name="isDisp">表示ON/OFF</param>
    public void SetDisp(bool isDisp)
    {
      SetDisp(isDisp, false);
    }

    /// <summary>表示ON/OFFをセット</summary>
    /// <param name="isDisp">表示ON/OFF</param>
    /// <param name="isImmediately">即時反映</param>
    public void SetDisp(bool isDisp, bool isImmediately)
    {
      // 表示フラグ
      isDisp_ = isDisp;
      // Without isImmediately the flag takes effect on the next Update. With it, the GameObject is
      // toggled at once.
      if (isImmediately && dispObj_ != null && dispObj_.GetGameObject())
      {
        dispObj_.GetGameObject().SetActive(isDisp);
      }
    }

    /// <summary>表示ON/OFF取得</summary>
    /// <returns>表示ON/OFF</returns>
    public bool IsDisp()
    {
      return isDisp_;
    }

    /// <summary>位置をセット</summary>
    /// <param name="pos">位置</param>
    public void SetPos(Vector3 pos)
    {
      pos_ = pos;
    }

    /// <summary>位置を取得</summary>
    /// <returns>位置</returns>
    public Vector3 GetPos()
    {
      return pos_;
    }

    /// <summary>スケールをセット</summary>
    /// <param name="scale">スケール</param>
    public void SetScale(Vector3 scale)
    {
      scale_ = scale;
    }

    /// <summary>スケールを取得</summary>
    /// <returns>スケール</returns>
    public Vector3 GetScale()
    {
      return scale_;
    }

    /// <summary>描画ピッチをセット</summary>
    /// <param name="pitch">描画ピッチ</param>
    /// <remarks>
    /// x != 0.0f : 文字幅の代わりに、指定ピッチ(×文字サイズ倍率)分ペンが移動する。空白文字も同様。
    /// x = 0.0f  : 文字幅(×文字サイズ倍率)分ペンが移動する。空白文字は半角ピッチ分移動する。
    /// y != 0.0f : 指定ピッチを行幅として使用する。
    /// y = 0.0f  : デフォルトの行幅を使用する。
    /// </remarks>
    public void SetPitch(Vector2 pitch)
    {
      // Pitch is in atlas pixel units before scaling. With x=24, every glyph and every space
      // advances 24 times the current size scale. With x=0, glyphs advance by their cell width and
      // spaces by 16, which is half of PITCH_X_DEFAULT.
      pitch_ = pitch;
    }

    /// <summary>描画ピッチを取得</summary>
    /// <returns>描画ピッチ</returns>
    public Vector2 GetPitch()
    {
      return pitch_;
    }

    /// <summary>描画ピッチのデフォルト値を取得</summary>
    /// <returns>描画ピッチのデフォルト値</returns>
    public Vector2 GetDefaultPitch()
    {
      return new Vector2(PITCH_X_DEFAULT, PITCH_Y_DEFAULT);
    }

    /// <summary>頂点カラーをセット</summary>
    /// <param name="color">頂点カラー</param>
    public void SetColor(Color color)
    {
      // color_ is the fallback for glyphs without a color tag. For tagged glyphs, only its alpha
      // is applied, multiplying the tag color's alpha.
      color_ = color;
    }

    /// <summary>頂点カラーを取得</summary>
    /// <returns>頂点カラー</returns>
    public Color GetColor()
    {
      return color_;
    }

    /// <summary>エッジカラーをセット</summary>
    /// <param name="edgeColor">エッジカラー</param>
    public void SetEdgeColor(Color edgeColor)
    {
      // edgeColor_ works the same way for outlines: it replaces untagged edge colors and scales
      // the alpha of edgecolor tags.
      edgeColor_ = edgeColor;
    }

    /// <summary>エッジカラーを取得</summary>
    /// <returns>エッジカラー</returns>
    public Color GetEdgeColor()
    {
      return edgeColor_;
    }

    /// <summary>頂点カラーをセット</summary>
    /// <param name="vtxColor">頂点カラー</param>
    public void SetVertexColor(Color vtxColor)
    {
      // SetupDisp multiplies the vertex color last into every glyph, edge and link color, so it
      // tints or fades the whole string. For example, a vertex alpha of 0.5 halves every alpha.
      vtxColor_ = vtxColor;
    }

    /// <summary>頂点カラーを取得</summary>
    /// <returns>頂点カラー</returns>
    public Color GetVertexColor()
    {
      return vtxColor_;
    }

    /// <summary>エッジフォントの表示オンオフをセット</summary>
    /// <param name="isEdge">エッジの表示オンオフ</param>
    public void SetEdge(bool isEdge)
    {
      // This global outline switch applies only to glyphs with no edge tag. An edge=true or
      // edge=false tag on a glyph overrides it either way.
      isEdge_ = isEdge;
    }

    /// <summary>エッジフォントのオンオフ情報を取得</summary>
    /// <returns>エッジフォントのオンオフ情報</returns>
    public bool IsEdge()
    {
      return isEdge_;
    }

    /// <summary>１行のみの表示制限をセット</summary>
    /// <param name="isOnlyOneLine">１行のみの表示制限</param>
    public void SetOnlyOneLine(bool isOnlyOneLine)
    {
      // When set, the first newline ends the layout pass, so later lines are neither laid out nor
      // measured.
      isOnlyOneLine_ = isOnlyOneLine;
    }

    /// <summary>１行のみの表示制限を取得</summary>
    /// <returns>１行のみの表示制限</returns>
    public bool IsOnlyOneLine()
    {
      return isOnlyOneLine_;
    }

    /// <summary>ダミー描画の実施をセット</summary>
    /// <param name="isNullDraw">ダミー描画の実施</param>
    public void SetNullDraw(bool isNullDraw)
    {
      // In null-draw mode, DrawStringSjisWithIndex advances the pen and the cursor bounds without
      // writing CharInfo records or meshBuf_ counts. GetStringDrawSizeSjis relies on this on a
      // clone to measure text.
      isNullDraw_ = isNullDraw;
    }

    /// <summary>ダミー描画の実施状態を取得</summary>
    /// <returns>ダミー描画の実施状態</returns>
    public bool IsNullDraw()
    {
      return isNullDraw_;
    }

    /// <summary>次の文字を描画するまでのフレーム待機数をセット</summary>
    /// <param name="waitFrame">次の文字を描画するまでのフレーム待機数</param>
    public void SetWaitFrame(int waitFrame)
    {
      // A positive wait makes each UpdateDrawString step lay out one glyph and then hold for that
      // many frames. A wait of zero or below lays out all remaining text in one step.
      dispWait_ = waitFrame;
    }

    /// <summary>次の文字を描画するまでのフレーム待機数を取得</summary>
    /// <returns>次の文字を描画するまでのフレーム待機数</returns>
    public int GetWaitFrame()
    {
      return dispWait_;
    }

    /// <summary>描画部分（メッシュ）のクリアを実施</summary>
    public void ClearDraw()
    {
      // In null-draw mode the buffer is kept, which matches the layout pass, since it never writes
      // meshBuf_ in that mode.
      if (isNullDraw_)
      {
        return;
      }

      // 文字バッファクリア
      meshBuf_.charNum = 0;
      // Only the counts and flags reset, and the arrays keep their capacity. The next SetupDisp
      // sees no records and clears all three meshes.
      meshBuf_.isCharCached = false;
      meshBuf_.isMeshCached = false;
    }

    /// <summary>描画トランスフォームを初期値に戻す</summary>
    public void ClearTransform()
    {
      if (dispObj_ != null)
      {
        // Resets the GameObject transform at once, but pos_, rot_ and scale_ keep their values, so
        // the next Update applies them again.
        dispObj_.SetupTransformTRS(Vector3.zero, Vector3.zero, Vector3.one, false);
      }
    }

    /// <summary>文字列指定描画 - Unicode文字列入力</summary>
    /// <param name="inputStr">入力文字列</param>
    /// <param name="drawPos">描画座標</param>
    public void DrawString(string inputStr, Vector2 drawPos)
    {
      DrawString(inputStr, drawPos, false);
    }

    /// <summary>文字列指定描画 - Unicode文字列入力</summary>
    /// <param name="inputStr">入力文字列</param>
    /// <param name="drawPos">描画座標</param>
    /// <param name="isAppend">描画バッファに追加</param>
    public void DrawString(string inputStr, Vector2 drawPos, bool isAppend)
    {
      // Strings are laid out as SJIS bytes with a trailing 0 terminator, which the layout loop
      // treats as the end of the text.
      byte[] strSjis = GetSjisByUnicode(inputStr);
      DrawStringSjis(strSjis, drawPos, isAppend);
    }

    /// <summary>文字列指定描画 - Sjis文字列入力</summary>
    /// <param name="inputStr">入力文字列</param>
    /// <param name="drawPos">描画座標</param>
    public void DrawStringSjis(byte[] inputStr, Vector2 drawPos)
    {
      DrawStringSjis(inputStr, drawPos, false);
    }

    /// <summary>文字列指定描画 - Sjis文字列入力</summary>
    /// <param name="inputStr">入力文字列</param>
    /// <param name="drawPos">描画座標</param>
    /// <param name="isAppend">描画バッファに追加</param>
    public void DrawStringSjis(byte[] inputStr, Vector2 drawPos, bool isAppend)
    {
      // Sjis文字列全体を一度に処理
      rsvStr_ = null;
      // Immediate drawing drops any reserved sequential text and zeroes locDiff_, so the pen
      // starts at drawPos. With isAppend, the new glyph records are written after the existing
      // charNum records instead of over them.
      rsvByteIndex_ = 0;
      rsvCharIndex_ = 0;
      loc_ = drawPos;
      locDiff_ = Vector2.zero;
      dispTimer_ = 0;
      // isAppend also decides the cursor bounds: appended text widens minCur_ and maxCur_ instead
      // of replacing them.
      DrawStringSjisWithIndex(inputStr, 0, isAppend ? meshBuf_.charNum : 0, drawPos, isAppend);
    }

    /// <summary>
    /// 文字列指定描画 - 読み出し位置指定
    /// 改行コード(\n)で改行
    /// </summary>
    /// <param name="inputStr">Sjis文字列</param>
    /// <param name="byteIndex">読み出し開始バイト位置</param>
    /// <param name="charIndex">書き込み開始文字インデックス</param>
    /// <param name="drawPos">描画座標</param>
    private void DrawStringSjisWithIndex(byte[] inputStr, int byteIndex, int charIndex, Vector2 drawPos)
    {
      // UpdateDrawString uses this overload, so each sequential step recomputes minCur_ and
      // maxCur_ from the reserve position instead of merging them.
      DrawStringSjisWithIndex(inputStr, byteIndex, charIndex, drawPos, false);
    }

    /// <summary>
    /// 文字列指定描画 - 読み出し位置指定
    /// 改行コード(\n)で改行
    /// </summary>
    /// <param name="inputStr">Sjis文字列</param>
    /// <param name="byteIndex">読み出し開始バイト位置</param>
    /// <param name="charIndex">書き込み開始文字インデックス</param>
    /// <param name="drawPos">描画座標</param>
    /// <param name="isAppend">描画バッファに追加</param>
    private void DrawStringSjisWithIndex(byte[] inputStr, int byteIndex, int charIndex, Vector2 drawPos, bool isAppend)
    {
      // One layout pass walks the SJIS bytes from byteIndex, handles newlines, spaces, tags and
      // glyphs, and writes CharInfo records from charIndex on. It stops at a 0 byte, at the array
      // end, at the one-line limit, at the glyph limit or, when dispWait_ is positive, after one
      // glyph. Tag state lives in locals and starts at its defaults on every call, and link
      // numbering restarts at 0, so the tags affect only what this call reaches.
      CharInfo charInfo;

      // メッシュバッファ数を決定
      int inputStrLengthMax = inputStr.Length;

      // 開始座標を決定
      float penX = dispWait_ >= 0 ? locDiff_.x : 0.0f;
      // A non-negative wait resumes from locDiff_, the offset that UpdateDrawString saved after
      // the previous step. DrawStringSjis zeroes that offset, so a one-shot draw still starts at
      // drawPos.
      float penY = dispWait_ >= 0 ? locDiff_.y : 0.0f;

      // 座標記録領域
      float curX = 0.0f;

      // 文字回転情報
      CharRot charRot = CharRot.None;

      // 文字縦位置合わせ情報
      CharAlignV charAlignV = CharAlignV.Center;

      // 文字サイズ倍率コントロール
      Vector2 scaleRate = Vector2.one;
      // Each size tag pushes the previous scale so its end tag can restore it. For example,
      // size=200 nested with size=50 gives 1.0, and an end tag with an empty stack is ignored.
      Stack<Vector2> scaleStack = new Stack<Vector2>();

      // 文字色コントロール
      Color charColor = new Color(0, 0, 0, -1);
      // An alpha of -1 marks that no tag is in force for either color. SetupDisp then uses color_
      // or edgeColor_ in place of such colors.
      Color edgeColor = new Color(0, 0, 0, -1);

      // 文字が縁を有するかのコントロール
      int isEdge = -1;

      // 文字がリンクを有するかのコントロール
      int linkIndex = -1;
      // linkIndex is the LinkInfo slot that the current glyphs belong to, or -1 for none.
      // curLinkNum counts the slots created in this call and becomes meshBuf_.linkNum at the end.
      int curLinkNum = 0;

      // 準備
      Vector2 src;
      Vector2 mapSize;

      // 描画
      bool isDispWait = dispWait_ > 0;
      // The cases consume the bytes, not the loop itself, so every path must advance byteIndex or
      // leave the loop.
      while (byteIndex < inputStrLengthMax)
      {
        // 終端チェック
        if (inputStr[byteIndex] == '\0')
        {
          break;
        }

        // 最大長チェック（記録）
        if (penX > curX)
        {
          // curX keeps the widest pen position seen. It is checked before each byte and once more
          // after END, so the width is that of the longest line even when a later line is shorter.
          curX = penX;
        }

        // 文字毎の処理
        int code;
        switch ((char)inputStr[byteIndex])
        {
          case '\n':
            penX = 0.0f;
            // A new line moves down by pitch_.y, or by 32 when that is 0, times the current
            // vertical scale. For example, with pitch 0 inside size=150 the pen drops 48.
            penY += ((pitch_.y != 0) ? pitch_.y : PITCH_Y_DEFAULT) * scaleRate.y;
            byteIndex++;

            // リンク
            if (linkIndex >= 0)
            {
              // 途切れたのでInfoは破棄、でも次の行に同じリンクが継続する可能性はある。
              // その際にまた仕切り直すことになるから、ここでインデックスを破棄してＯＫ。
              if (IncreaseLinkInfo(curLinkNum))
              {
                // A link that continues past a newline gets a fresh LinkInfo, so each line has its
                // own bounding rectangle. The url is copied from the slot just before, which is
                // the one the link was using. Once 16 slots exist, the rest of the link is drawn
                // as plain text.
                linkIndex = curLinkNum;
                meshBuf_.linkInfoes[linkIndex].url = meshBuf_.linkInfoes[linkIndex - 1].url;  // この通過点で<link=?>>が出てこない場合の匿名リンク対策
                curLinkNum++;
              }
              else
              {
                linkIndex = -1;
              }
            }

            // The newline has already moved penY before the pass stops, so the cursor reported
            // afterwards is at the start of the second line.
            if (isOnlyOneLine_)
            {
              goto END;
            }
            break;
          case ' ':
            // A space only moves the pen and writes no glyph record.
            penX += ((pitch_.x != 0) ? pitch_.x : PITCH_X_DEFAULT * 0.5f) * scaleRate.x;
            byteIndex++;
            break;
          case '<':  // タグ
            int nextIndex;
            bool isEndTag;
            string tagName;
            string tagParam;
            // ReadStringTagSjis returns false when there is no closing '>', but nextIndex is still
            // taken below, so the unterminated text is skipped rather than drawn.
            if (ReadStringTagSjis(inputStr, byteIndex, out nextIndex, out isEndTag, out tagName, out tagParam))
            {
              // 座標記録領域
              Vector2 scalePrim;

              // タグ展開
              if (tagName == "rotation")
              {
                if (isEndTag)
                {
                  charRot = CharRot.None;
                }
                else
                {
                       // Any other value, including an empty one, resets the glyph to upright, as
                       // does the end tag.
                       if (tagParam == "left")   charRot = CharRot.Left;
                  else if (tagParam == "right")  charRot = CharRot.Right;
                  else if (tagParam == "half")   charRot = CharRot.Half;
                  else if (tagParam == "hflip")  charRot = CharRot.HFlip;
                  else if (tagParam == "vflip")  charRot = CharRot.VFlip;
                  else                           charRot = CharRot.None;
                }
              }
              else if (tagName == "alignv")
              {
                if (isEndTag)
                {
                  charAlignV = CharAlignV.Center;
                }
                else
                {
                       if (tagParam == "top")    charAlignV = CharAlignV.Top;
                  else if (tagParam == "center") charAlignV = CharAlignV.Center;
                  else if (tagParam == "bottom") charAlignV = CharAlignV.Bottom;
                  else                           charAlignV = CharAlignV.Center;
                }
              }
              else if (tagName == "size")
              {
                if (isEndTag)
                {
                  if (scaleStack.Count > 0)
                  {
                    scaleRate = scaleStack.Pop();
                  }
                }
                else
                {
                  // Size values are percentages. size=150 scales both axes by 1.5, and size=200,50
                  // gives 2.0 wide and 0.5 tall. Each value is multiplied into the current scale,
                  // and Convert.ToSingle throws FormatException on text that is not a number.
                  int pos = tagParam.IndexOf(',');
                  if (pos >= 0)
                  {
                    // 「x,y」
                    string scaleXStr = tagParam.Substring(0, pos);
                    string scaleYStr = tagParam.Substring(pos + 1);
                    scalePrim.x = Convert.ToSingle(scaleXStr) / 100.0f;
                    scalePrim.y = Convert.ToSingle(scaleYStr) / 100.0f;
                  }
                  else
                  {
                    // 「xy」
                    scalePrim.x = Convert.ToSingle(tagParam) / 100.0f;
                    scalePrim.y = scalePrim.x;
                  }
                  scaleStack.Push(scaleRate);
                  scaleRate.x *= scalePrim.x;
                  scaleRate.y *= scalePrim.y;
                }
              }
              else if (tagName == "color")
              {
                if (isEndTag)
                {
                  charColor = new Color(0, 0, 0, -1);
                }
                else
                {
                  // FontColor.GetColorByName resolves the color name. The closing tag restores the
                  // -1 alpha marker, so later glyphs fall back to color_.
                  charColor = FontColor.GetColorByName(tagParam);
                }
              }
              else if (tagName == "edgecolor")
              {
                if (isEndTag)
                {
                  edgeColor = new Color(0, 0, 0, -1);
                }
                else
                {
                  edgeColor = FontColor.GetColorByName(tagParam);
                }
              }
              else if (tagName == "edge")
              {
                if (isEndTag)
                {
                  isEdge = -1;
                }
                else
                {
                       // isEdge -1 defers to the Font's isEdge_ flag in SetupDisp, while 0 and 1
                       // force the outline off or on for the tagged glyphs.
                       if (tagParam == "false") isEdge = 0;
                  else if (tagParam == "true") isEdge = 1;
                  else isEdge = -1;
                }
              }
              else if (tagName == "link")
              {
                if (isEndTag)
                {
                  linkIndex = -1;
                }
                else
                {
                  // Each link tag opens a new slot whose rect starts empty. When IncreaseLinkInfo
                  // refuses because 16 slots exist, the glyphs up to the end tag get no link. The
                  // end tag only clears linkIndex; the slot and its url stay in linkInfoes.
                  if (IncreaseLinkInfo(curLinkNum))
                  {
                    linkIndex = curLinkNum;
                    meshBuf_.linkInfoes[linkIndex].url = tagParam;
                    curLinkNum++;
                  }
                  else
                  {
                    linkIndex = -1;
                  }
                }
              }

              // 処理した文字列分進める
              byteIndex = nextIndex;
            }
            else
            {
              byteIndex = nextIndex;
            }
            break;
          default:// 通常文字
            // A byte below 0x80 is a one-byte code. Anything else is read as a two-byte code, high
            // byte first: bytes 0x88 and 0x9F give 0x889F, which is the key passed to
            // SeekByCharCode.
            if (inputStr[byteIndex] < 0x80)
            {
              code = inputStr[byteIndex];
              byteIndex++;
            }
            else
            {
              code = (int)(inputStr[byteIndex] << 8) + inputStr[byteIndex + 1];
              byteIndex += (int)2;
            }

            // マップした文字単位の矩形を取得しUV情報に変換
            src = Vector2.zero;
            mapSize = Vector2.zero;
            // A code that the cell data does not contain is dropped. Its bytes are consumed, but
            // neither the pen nor charIndex moves, so the character leaves no glyph and no gap.
            if (pfcp_.SeekByCharCode((ushort)code))
            {
              src.x = pfcp_.posX;
              src.y = pfcp_.posY;
              mapSize.x = pfcp_.sizeX;
              mapSize.y = pfcp_.sizeY;
            }
            else
            {
              break;
            }

            // ダミー情報処理時はこの辺りまで
            if (isNullDraw_)
            {
              // Null-draw counts glyphs and advances the pen exactly as a real glyph does, so
              // measured sizes match drawn ones. The 4096 record limit below does not apply here.
              charIndex++;
              penX += ((pitch_.x != 0) ? pitch_.x : mapSize.x) * scaleRate.x;
              if (isDispWait)
              {
                goto END;
              }
              break;
            }

            // 文字バッファ領域が足りなくなった場合は文字バッファを拡張する
            if (charIndex >= meshBuf_.charMax)
            {
              // 文字数が限度に達していたら描画停止
              if (meshBuf_.charMax >= CHAR_MAX_LIMIT)
              {
                // Reaching 4096 records ends this pass, and the rest of the text is left unread.
                goto END;
              }

              // 記録
              CharInfo[] charInfoes_Prim = meshBuf_.charInfoes;
              int prim_Num = meshBuf_.charMax;

              // 文字数バッファ領域拡張
              int charMax = (meshBuf_.charMax + CHAR_MAX_INC_UNIT);
              // Capacity grows by 32 and is clamped to 4096. The old records are copied over, so
              // appended drawing keeps the earlier glyphs.
              if (charMax > CHAR_MAX_LIMIT)
              {
                charMax = CHAR_MAX_LIMIT;
              }
              if (charMax > 0)
              {
                meshBuf_.charInfoes = new CharInfo[charMax];
                if (charInfoes_Prim != null)
                {
                  Array.Copy(charInfoes_Prim, meshBuf_.charInfoes, prim_Num);
                }
              }

              // 文字数バッファ領域記録
              meshBuf_.charMax = charMax;
            }

            // 文字毎の情報格納
            charInfo = new CharInfo();
            // dstPos is in layout space: drawPos plus the pen offset, with y growing downward.
            // SetupDisp negates y when it builds the vertices.
            charInfo.dstPos.x = drawPos.x + penX;
            charInfo.dstPos.y = drawPos.y + penY;
            // The drawn size is the atlas cell size times the current scale, so a 20x32 cell
            // inside size=150 becomes 30x48.
            charInfo.dstSize.x = mapSize.x * scaleRate.x;
            charInfo.dstSize.y = mapSize.y * scaleRate.y;

            // Alignment matters only for scaled glyphs and places them within the unscaled cell
            // height. For a 32-high cell at size=50, Top leaves the glyph at the line top, Center
            // moves it down 8 and Bottom moves it down 16. Top shares the default branch.
            switch (charAlignV)
            {
              case CharAlignV.Top:
              default:
                break;
              case CharAlignV.Center:
                charInfo.dstPos.y += (mapSize.y - charInfo.dstSize.y) * 0.5f;
                break;
              case CharAlignV.Bottom:
                charInfo.dstPos.y += (mapSize.y - charInfo.dstSize.y);
                break;
            }

            // Each record takes a copy of the tag state in force now, so SetupDisp can rebuild the
            // colors later without parsing the text again.
            charInfo.srcPos = src;
            charInfo.srcSize = mapSize;
            charInfo.charRot = charRot;
            charInfo.charColor = charColor;
            charInfo.charEdgeColor = edgeColor;
            charInfo.isCharEdge = isEdge;
            charInfo.charLinkIndex = linkIndex;
            meshBuf_.charInfoes[charIndex] = charInfo;

            // リンク上下左右端情報筆頭
            if (linkIndex >= 0)
            {
              // The link rectangle grows to the union of its glyphs' drawn rectangles.
              // IncreaseLinkInfo starts it at float.MaxValue and float.MinValue, so the first
              // glyph sets all four edges.
              LinkInfo linkInfo = meshBuf_.linkInfoes[linkIndex];
              float minX = charInfo.dstPos.x;
              float maxX = charInfo.dstPos.x + charInfo.dstSize.x;
              float minY = charInfo.dstPos.y;
              float maxY = charInfo.dstPos.y + charInfo.dstSize.y;
              if (minX < linkInfo.rect.xMin) linkInfo.rect.xMin = minX;
              if (maxX > linkInfo.rect.xMax) linkInfo.rect.xMax = maxX;
              if (minY < linkInfo.rect.yMin) linkInfo.rect.yMin = minY;
              if (maxY > linkInfo.rect.yMax) linkInfo.rect.yMax = maxY;
              meshBuf_.linkInfoes[linkIndex] = linkInfo;
            }

            // indexを先に進める
            charIndex++;

            // 描画字単位のオフセットを設定
            penX += ((pitch_.x != 0) ? pitch_.x : mapSize.x) * scaleRate.x;

            // ウエイト付きならこの辺りで処理を抜ける
            if (isDispWait)
            {
              goto END;
            }
            break;
        }
      }
// Every exit path, including the wait, one-line and glyph-limit jumps, goes through here, so the
// buffers, the cursor and the reserve position are always stored.
END:

      // 最大長チェック（記録）
      if (penX > curX)
      {
        curX = penX;
      }

      // 描画用バッファに記録
      if (!isNullDraw_)
      {
        // The glyph and link counts are overwritten, not added to. When appending, charIndex
        // already includes the earlier records, while linkNum becomes only the links created in
        // this call.
        meshBuf_.charNum = charIndex;
        meshBuf_.linkNum = curLinkNum;
        meshBuf_.isCharCached = true;
        // Marking the mesh stale makes the next SetupDisp rebuild even when the colors are
        // unchanged.
        meshBuf_.isMeshCached = false;
      }

      // 現在の文字列アトリビュート保存
      Vector2 drawPosRect = drawPos;
      // The box runs from drawPos to the widest pen x and to the top of the last line. Line height
      // is not included, which is why the size getters add one line when the pen is not at the
      // start of a line.
      Vector2 drawPosRectEnd = drawPos + new Vector2(curX, penY);
      nowCur_.x = drawPos.x + penX;
      // nowCur_ is where the next glyph would go, and UpdateDrawString turns it into locDiff_ for
      // the next step.
      nowCur_.y = drawPos.y + penY;

      // 現在文字列左上右下記録
      if (isAppend)
      {
        if (drawPosRect.x < minCur_.x)
        {
          minCur_.x = drawPosRect.x;
        }
        if (drawPosRect.y < minCur_.y)
        {
          minCur_.y = drawPosRect.y;
        }
        if (drawPosRectEnd.x > maxCur_.x)
        {
          maxCur_.x = drawPosRectEnd.x;
        }
        if (drawPosRectEnd.y > maxCur_.y)
        {
          maxCur_.y = drawPosRectEnd.y;
        }
      }
      else
      {
        // Without isAppend the box is replaced, so only the latest call's text is measured.
        minCur_ = drawPosRect;
        maxCur_ = drawPosRectEnd;
      }

      // 描画座標を記録
      rsvByteIndex_ = byteIndex;
      // Storing the stop position lets UpdateDrawString resume at the next unread byte and the
      // next free record.
      rsvCharIndex_ = charIndex;
    }

    /// <summary>文字列からタグ情報を読み取る</summary>
    /// <param name="inputStr">読み出し対象の文字列</param>
    /// <param name="byteIndex">読み出し開始インデックス</param>
    /// <param name="nextIndex">次回読み出し開始インデックス</param>
    /// <param name="isEndTag">終了タグかどうか</param>
    /// <param name="tagName">タグ名</param>
    /// <param name="tagParam">タグパラメータ文字列</param>
    /// <returns>読み取り成功可否</returns>
    private bool ReadStringTagSjis(byte[] inputStr, int byteIndex, out int nextIndex, out bool isEndTag, out string tagName, out string tagParam)
    {
      // バイトサイズ
      int byteSize = inputStr.Length;

      // Entered with byteIndex on '<'. Bytes up to '>' are collected one char per byte, so only
      // single-byte text in tag names and values compares as expected against the names the caller
      // checks.
      StringBuilder sb = new StringBuilder();

      // <xxx>
      bool isFirstByte = false;
      bool isLastByte = false;
      if (inputStr[byteIndex] == '<')
      {
        byteIndex++;

        // 終了タグ？
        if (byteIndex < byteSize && inputStr[byteIndex] == '/')
        {
          // A slash right after '<' marks an end tag and is not part of the name, so </size>
          // yields the name size.
          isFirstByte = true;
          byteIndex++;
        }

        for (; byteIndex < byteSize; byteIndex++)
        {
          // 文字指定
          char c = (char)inputStr[byteIndex];

          // ”\0”はシステム的に使用不可
          if (c == '\0')
          {
            // Stopping at a 0 byte leaves byteIndex on it, so the caller's loop then ends at the
            // terminator.
            break;
          }

          // ”>”で読み込み終了
          if (c == '>')
          {
            isLastByte = true;
            byteIndex++;
            break;
          }

          // 普通に追加
          sb.Append(c);
        }
      }

      // パース
      string tag = sb.ToString();
      // Everything before the first '=' is the name and the rest is the value: color=Red gives
      // color and Red, and link=a=b gives link and a=b. Without '=', the whole text is the name
      // and the value is empty. The name is not trimmed, so a space before '=' leaves it
      // unrecognised.
      int scan = tag.IndexOf('=');
      nextIndex = byteIndex;
      isEndTag = isFirstByte;
      if (scan >= 0)
      {
        string tagName0 = tag.Substring(0, scan);
        string tagParam0 = tag.Substring(scan + 1);

        // パラメータが’'または"'でくくられていれば、くくり文字を取る
        int len = tagParam0.Length;
        if (len >= 2)
        {
          if ((tagParam0[0] == '\'' && tagParam0[len - 1] == '\'')
            || (tagParam0[0] == '"' && tagParam0[len - 1] == '"'))
          {
            // One pair of matching single or double quotes is stripped, so size='150' gives 150. A
            // lone quote or a mismatched pair is kept.
            tagParam0 = tagParam0.Substring(1, len - 2);
          }
        }
        tagName = tagName0;
        tagParam = tagParam0;
      }
      else
      {
        tagName = tag;
        tagParam = string.Empty;
      }
      // The name and value are set even on failure, but the caller ignores them unless '>' was
      // found.
      return isLastByte;
    }

    /// <summary>文字列から描画幅を取得</summary>
    /// <param name="inputStr">描画文字列</param>
    /// <returns>描画幅</returns>
    public float GetStringDrawLength(string inputStr)
    {
      byte[] strSjis = GetSjisByUnicode(inputStr);
      return GetStringDrawLengthSjis(strSjis);
    }

    /// <summary>文字列から描画幅を取得</summary>
    /// <param name="inputStr">描画文字列</param>
    /// <returns>描画幅</returns>
    public float GetStringDrawLengthSjis(byte[] inputStr)
    {
      return GetStringDrawSizeSjis(inputStr).x;
    }

    /// <summary>文字列から描画サイズを取得</summary>
    /// <param name="inputStr">描画文字列</param>
    /// <returns>描画サイズ</returns>
    public Vector2 GetStringDrawSize(string inputStr)
    {
      byte[] strSjis = GetSjisByUnicode(inputStr);
      return GetStringDrawSizeSjis(strSjis);
    }

    /// <summary>文字列から描画サイズを取得</summary>
    /// <param name="inputStr">描画文字列</param>
    /// <returns>描画サイズ</returns>
    public Vector2 GetStringDrawSizeSjis(byte[] inputStr)
    {
      // Measures by running the real layout on a clone in null-draw mode with no wait. All the
      // text is laid out in one pass, and neither this instance's glyph records nor its cursor
      // fields change.
      Font font = Clone();
      // Clearing the clone's link array makes any link tags met during measurement allocate a new
      // array for the clone, instead of writing into the array it shares with this instance.
      font.meshBuf_.linkInfoes = null;
      font.meshBuf_.linkMax = 0;
      font.SetNullDraw(true);
      font.SetWaitFrame(0);
      font.DrawStringSjis(inputStr, Vector2.zero);
      // Adds one line height when the last line has content. For AB with 20-wide cells and pitch
      // 0, maxCur_ is (40,0) and becomes (40,32). Text that ends in a newline already has the pen
      // at x=0 and y=32, so nothing is added.
      if (font.nowCur_.x > 0)
      {
        font.nowCur_.y += (pitch_.y != 0) ? pitch_.y : PITCH_Y_DEFAULT;
        if (font.nowCur_.y > font.maxCur_.y)
        {
          font.maxCur_.y = font.nowCur_.y;
        }
      }
      return font.maxCur_;
    }

    /// <summary>現在の描画内容から描画サイズを取得</summary>
    /// <returns>現在の描画サイズ</returns>
    public Vector2 GetStringCurrentDrawSize()
    {
      // The same measure as GetStringDrawSizeSjis but for what was last laid out, taken from
      // minCur_ to maxCur_. With isAppend it spans all the appended calls.
      Vector2 retSize = maxCur_ - minCur_;
      if (nowCur_.x > 0)
      {
        retSize.y += (pitch_.y != 0) ? pitch_.y : PITCH_Y_DEFAULT;
      }
      return retSize;
    }

    /// <summary>順次表示の描画完了を判定</summary>
    /// <returns>順次表示の描画完了(true)の場合</returns>
    public bool IsDrawFinished()
    {
      if (rsvStr_ == null)
      {
        return true;
      }

      // Sequential display is complete once the read position reaches the end of the reserved
      // bytes or a terminator. It is also complete when nothing is reserved.
      if (rsvByteIndex_ >= rsvStr_.Length || rsvStr_[rsvByteIndex_] == '\0')
      {
        return true;
      }
      return false;
    }

    /// <summary>順次表示の描画予約 - Unicode文字列入力</summary>
    /// <param name="inputStr">入力文字列</param>
    /// <param name="drawPos">描画座標</param>
    public void ReserveDrawString(string inputStr, Vector2 drawPos)
    {
      ReserveDrawString(inputStr, drawPos, false);
    }

    /// <summary>順次表示の描画予約 - Unicode文字列入力</summary>
    /// <param name="inputStr">入力文字列</param>
    /// <param name="drawPos">描画座標</param>
    /// <param name="isAppend">描画バッファに追加</param>
    public void ReserveDrawString(string inputStr, Vector2 drawPos, bool isAppend)
    {
      byte[] strSjis = GetSjisByUnicode(inputStr);
      ReserveDrawStringSjis(strSjis, drawPos, isAppend);
    }

    /// <summary>順次表示の描画予約 - Sjis文字列入力</summary>
    /// <param name="inputStr">入力文字列</param>
    /// <param name="drawPos">描画座標</param>
    public void ReserveDrawStringSjis(byte[] inputStr, Vector2 drawPos)
    {
      ReserveDrawStringSjis(inputStr, drawPos, false);
    }

    /// <summary>順次表示の描画予約 - Sjis文字列入力</summary>
    /// <param name="inputStr">入力文字列</param>
    /// <param name="drawPos">描画座標</param>
    /// <param name="isAppend">描画バッファに追加</param>
    public void ReserveDrawStringSjis(byte[] inputStr, Vector2 drawPos, bool isAppend)
    {
      // Only stores the bytes and the start position; nothing is laid out until Update calls
      // UpdateDrawString. The array is kept by reference, so changing it afterwards changes what
      // is drawn.
      if (rsvStr_ != null)
      {
        rsvStr_ = null;
      }
      rsvStr_ = inputStr;
      rsvByteIndex_ = 0;
      // With isAppend the sequence writes after the current records. Otherwise it writes from
      // record 0, and older records past the new count are ignored, because each step's END sets
      // charNum.
      rsvCharIndex_ = isAppend ? meshBuf_.charNum : 0;
      loc_ = drawPos;
      locDiff_ = Vector2.zero;
      dispTimer_ = 0;
    }

    /// <summary>順次表示の更新</summary>
    /// <returns>順次表示の描画完了(true)の場合</returns>
    private bool UpdateDrawString()
    {
      // Each call advances the reserved text by at most one layout step.
      if (IsDrawFinished())
      {
        return true;
      }

      // ウエイト更新
      if (dispTimer_ == 0)
      {
        // The timer reloads before drawing. With a wait of 2, glyphs appear on frames 1, 3 and 5:
        // frame 1 draws and counts 2 down to 1, frame 2 counts down to 0, and frame 3 draws again.
        // With a wait of 0, the first step lays out everything left.
        dispTimer_ = dispWait_;
        if (rsvStr_ != null)
        {
          DrawStringSjisWithIndex(rsvStr_, rsvByteIndex_, rsvCharIndex_, loc_);
          // Saving the pen offset relative to loc_ lets the next step continue on the same line
          // and column.
          locDiff_ = nowCur_ - loc_;
        }
      }
      if (dispTimer_ > 0)
      {
        dispTimer_--;
      }

      return false;
    }

    /// <summary>リンクの数を取得</summary>
    /// <returns>リンクの数</returns>
    public int GetLinkNum()
    {
      return meshBuf_.linkNum;
    }

    /// <summary>リンク情報を取得</summary>
    /// <param name="index">リンクのインデックス</param>
    /// <returns>リンク情報</returns>
    public LinkInfo GetLinkInfo(int index)
    {
      // An out-of-range index returns a default LinkInfo, with a null url and a zero rect, instead
      // of throwing.
      if (index >= 0 && index < meshBuf_.linkNum)
      {
        return meshBuf_.linkInfoes[index];
      }
      return default(LinkInfo);
    }

    /// <summary>リンク操作中に使用する情報をセット</summary>
    /// <param name="index">リンクのインデックス</param>
    public void SetLinkOperatingIndex(int index)
    {
      // The index is part of SetupDisp's cache key, so a different value recolors the matching
      // link glyphs with linkOnColor_ on the next Update.
      linkOpeIndex_ = index;
    }

    /// <summary>リンク操作中に使用する情報をリセット</summary>
    public void ResetLinkOperatingIndex()
    {
      linkOpeIndex_ = -1;
    }

    /// <summary>描画リンクリスト拡張</summary>
    private bool IncreaseLinkInfo(int curLinkNum)
    {
      // Returns whether slot curLinkNum can be used, and on success resets that slot to an empty
      // url and an inverted rect. Capacity grows 0, 4, 8, 12, 16 with the existing slots copied,
      // and requests past 16 are refused.
      bool isAdded = true;
      if (curLinkNum >= meshBuf_.linkMax)
      {
        // リンク数が限度に達していたら追加しない
        if (meshBuf_.linkMax >= LINK_MAX_LIMIT)
        {
          isAdded = false;
        }
        else
        {
          // 記録
          LinkInfo[] linkInfoes_Prim = meshBuf_.linkInfoes;
          int prim_Num = meshBuf_.linkMax;

          // リンク数バッファ領域拡張
          int linkMax = (meshBuf_.linkMax + LINK_MAX_INC_UNIT);
          if (linkMax > LINK_MAX_LIMIT)
          {
            linkMax = LINK_MAX_LIMIT;
          }
          if (linkMax > 0)
          {
            meshBuf_.linkInfoes = new LinkInfo[linkMax];
            if (linkInfoes_Prim != null)
            {
              Array.Copy(linkInfoes_Prim, meshBuf_.linkInfoes, prim_Num);
            }
          }

          // リンク数バッファ領域記録
          meshBuf_.linkMax = linkMax;
        }
      }
      if (isAdded)
      {
        LinkInfo linkInfo = new LinkInfo();
        linkInfo.url = string.Empty;
        // Min at float.MaxValue and max at float.MinValue make the rect inverted, so the first
        // glyph's edges always win the comparisons in the layout pass. A link that never gets a
        // glyph keeps these extreme values.
        linkInfo.rect = Rect.MinMaxRect(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);  // 排他的仕様
        meshBuf_.linkInfoes[curLinkNum] = linkInfo;
      }
      return isAdded;
    }

    /// <summary>ゲームオブジェクトの取得</summary>
    public GameObject GetGameObject()
    {
      if (dispObj_ != null)
      {
        return dispObj_.GetGameObject();
      }
      return null;
    }

    /// <summary>パラメーター群を初期化</summary>
    private void InitParam()
    {
      // The draw settings start hidden, at the origin with unit scale, with white text, a black
      // outline, the outline off, the default pitch and no wait. LoadShare calls this after every
      // Unload.
      isDisp_ = false;
      pos_    = Vector3.zero;
      rot_    = Vector3.zero;
      scale_  = Vector3.one;
      pitch_  = Vector2.zero;
      color_  = Color.white;
      edgeColor_ = Color.black;
      vtxColor_ = Color.white;
      nowCur_ = Vector2.zero;
      minCur_ = Vector2.zero;
      maxCur_ = Vector2.zero;
      isEdge_ = false;
      isOnlyOneLine_ = false;
      isNullDraw_ = false;
      rsvStr_ = null;
      rsvByteIndex_ = 0;
      rsvCharIndex_ = 0;
      loc_ = Vector2.zero;
      locDiff_ = Vector2.zero;
      dispWait_ = 0;
      dispTimer_ = 0;
    }

    /// <summary>表示物のセットアップ処理</summary>
    private void SetupDisp()
    {
      // ゲームオブジェクトON/OFF制御
      bool isDisp = IsDisp();
      // SetupDisp turns the CharInfo records into mesh data. It returns early when the font is
      // hidden or has no renderer. It clears all three meshes when there are no records, and it
      // skips the rebuild when the cached inputs still match.
      if (dispObj_.GetGameObject())
      {
        dispObj_.GetGameObject().SetActive(isDisp);
      }
      if (!isDisp)
      {
        return;
      }

      // 準備
      Mesh mesh = dispObj_.GetMesh();
      MeshRenderer mtrl = dispObj_.GetMeshRenderer();

      if (mtrl == null)
      {
        return;
      }

      // 文字数
      int charNum = meshBuf_.isCharCached ? meshBuf_.charNum : 0;

      // 文字数が０ならメッシュ解放
      if (charNum <= 0)
      {
        // メッシュ解放
        mesh.Clear();
        // Clearing the edge and link meshes as well keeps old outlines and link bars from staying
        // visible after the text is cleared.
        edgeMeshFilter_.mesh.Clear();
        linkMeshFilter_.mesh.Clear();
        return;
      }

      // パラメータ差分されなければ再作成しない
      if (meshBuf_.isMeshCached)
      {
        // If the records have not changed since the last build and the colors and highlight index
        // are identical, the mesh already matches.
        if (meshBuf_.IsParamEqualToCache(color_, edgeColor_, vtxColor_, isEdge_, linkOpeIndex_))
        {
          // 再構築を省略
          return;
        }
        meshBuf_.isMeshCached = false;
      }

      // UVs are normalised by the size of the glyph material's texture. The edge mesh reuses these
      // UVs, and the link strip is computed with the same size.
      Material mat = mtrl.sharedMaterial;
      Vector2 mapMaxSize;
      mapMaxSize.x = mat.mainTexture.width;
      mapMaxSize.y = mat.mainTexture.height;
      int charNum_Effective = 0;
      bool isEdgeMesh = false;
      bool isLinkMesh = false;

      // 既存のメッシュを更新する
      if (!meshBuf_.isMeshCached)
      {

        // メッシュバッファ領域が足りなくなった場合は文字バッファを拡張する
        if (meshBuf_.charMax > meshBuf_.meshMax)
        {
          // The vertex arrays are reallocated to match charMax, with 4 vertices and 6 indices per
          // glyph. Their contents are rebuilt below anyway, so nothing is copied.
          int meshMax = meshBuf_.charMax;
          if (meshMax > 0)
          {
            meshBuf_.vertices    = new Vector3[meshMax * 4];
            meshBuf_.uv          = new Vector2[meshMax * 4];
            meshBuf_.colors      = new Color[meshMax * 4];
            meshBuf_.edgeColors  = new Color[meshMax * 4];
            meshBuf_.triangles   = new int[meshMax * 6];
          }
          meshBuf_.meshMax = meshMax;
        }

        // バッファ用意
        bool isLinkCharExist = false;
        // The link arrays are created or enlarged only when some glyph has a link. They are sized
        // to charNum*4 and kept afterwards for reuse.
        for (int i = 0; i < charNum; i++)
        {
          if (meshBuf_.charInfoes[i].charLinkIndex >= 0)
          {
            isLinkCharExist = true;
            break;
          }
        }
        if (isLinkCharExist)
        {
          if (meshBuf_.linkUv == null || charNum * 4 > meshBuf_.linkUv.Count<Vector2>())
          {
            meshBuf_.linkUv = new Vector2[charNum * 4];
          }
          if (meshBuf_.linkColors == null || charNum * 4 > meshBuf_.linkColors.Count<Color>())
          {
            meshBuf_.linkColors = new Color[charNum * 4];
          }
        }

        // まずはリンク部分のＵＶ座標を算出
        Vector2 uv0;
        // The link strip's UVs are the same for every linked glyph, so they are computed once.
        // Atlas y runs down from the top, hence 1 minus y over height.
        uv0.x = linkSrcPos_.x / mapMaxSize.x;
        uv0.y = 1.0f - linkSrcPos_.y / mapMaxSize.y;
        Vector2 uv1;
        uv1.x = (linkSrcPos_.x + linkSrcSize_.x) / mapMaxSize.x;
        uv1.y = 1.0f - (linkSrcPos_.y + linkSrcSize_.y) / mapMaxSize.y;

        // 文字数がmeshCountを超えていた場合は安全範囲
        if (charNum > meshBuf_.charMax) charNum = meshBuf_.charMax;

        // メッシュ更新
        Vector2 pos, size;
        Vector2 share1;
        Vector2 share2;
        Vector2 vtx1, vtx2, vtx3, vtx4;
        Vector2 src, sizeMap;
        Vector2 posv1, posv2;
        Color col_Prim = new Color();
        for (int i = 0; i < charNum; i++)
        {
          // charNum_Effective always equals i here, because every record produces a quad, so the
          // quad's vertices start at 4*i.
          int vtxBase = 4 * charNum_Effective;

          // 描画文字情報
          pos = meshBuf_.charInfoes[i].dstPos;
          size = meshBuf_.charInfoes[i].dstSize;
          src = meshBuf_.charInfoes[i].srcPos;
          sizeMap = meshBuf_.charInfoes[i].srcSize;

          // 描画文字情報
          // [3][0]
          // [2][1]
          share1.x = pos.x;
          // Layout y grows downward and mesh y grows upward, so y is negated. share1 is the
          // top-left corner and share2 the bottom-right; vtx1 is top-left, vtx2 bottom-left, vtx3
          // bottom-right and vtx4 top-right.
          share1.y = pos.y * -1.0f;
          share2.x = pos.x + size.x;
          share2.y = (pos.y + size.y) * -1.0f;
          vtx2 = new Vector2(share1.x, share2.y);
          vtx1 = new Vector2(share1.x, share1.y);
          vtx3 = new Vector2(share2.x, share2.y);
          vtx4 = new Vector2(share2.x, share1.y);

          // フォントテクスチャ情報
          // [a][d]
          // [b][c]
          posv1.x =    src.x / mapMaxSize.x;
          // Cell positions count from the top of the texture, while UV v counts from the bottom.
          // For example, a cell at y=0 and 32 high in a 256-high atlas spans v from 1.0 to 0.875.
          posv1.y = 1.0f - src.y / mapMaxSize.y;
          posv2.x =    (src.x + sizeMap.x) / mapMaxSize.x;
          posv2.y = 1.0f - (src.y + sizeMap.y) / mapMaxSize.y;

          // The UVs are fixed per slot: 0 is bottom-left, 1 top-left, 2 bottom-right and 3
          // top-right of the cell. Each rotation only changes which quad corner each slot
          // occupies. For example, Left puts the cell's bottom-left at the quad's bottom-right,
          // which turns the glyph a quarter turn.
          switch (meshBuf_.charInfoes[i].charRot)
          {
            case CharRot.None:
            default:
              meshBuf_.vertices[vtxBase]   = new Vector3(vtx2.x, vtx2.y, 0.0f);
              meshBuf_.vertices[vtxBase+1] = new Vector3(vtx1.x, vtx1.y, 0.0f);
              meshBuf_.vertices[vtxBase+2] = new Vector3(vtx3.x, vtx3.y, 0.0f);
              meshBuf_.vertices[vtxBase+3] = new Vector3(vtx4.x, vtx4.y, 0.0f);
              break;
            case CharRot.Left:   // +90
              meshBuf_.vertices[vtxBase]   = new Vector3(vtx3.x, vtx3.y, 0.0f);
              meshBuf_.vertices[vtxBase+1] = new Vector3(vtx2.x, vtx2.y, 0.0f);
              meshBuf_.vertices[vtxBase+2] = new Vector3(vtx4.x, vtx4.y, 0.0f);
              meshBuf_.vertices[vtxBase+3] = new Vector3(vtx1.x, vtx1.y, 0.0f);
              break;
            case CharRot.Right:  // -90
              meshBuf_.vertices[vtxBase]   = new Vector3(vtx1.x, vtx1.y, 0.0f);
              meshBuf_.vertices[vtxBase+1] = new Vector3(vtx4.x, vtx4.y, 0.0f);
              meshBuf_.vertices[vtxBase+2] = new Vector3(vtx2.x, vtx2.y, 0.0f);
              meshBuf_.vertices[vtxBase+3] = new Vector3(vtx3.x, vtx3.y, 0.0f);
              break;
            case CharRot.Half:   // 180
              meshBuf_.vertices[vtxBase]   = new Vector3(vtx4.x, vtx4.y, 0.0f);
              meshBuf_.vertices[vtxBase+1] = new Vector3(vtx3.x, vtx3.y, 0.0f);
              meshBuf_.vertices[vtxBase+2] = new Vector3(vtx1.x, vtx1.y, 0.0f);
              meshBuf_.vertices[vtxBase+3] = new Vector3(vtx2.x, vtx2.y, 0.0f);
              break;
            case CharRot.HFlip:
              meshBuf_.vertices[vtxBase]   = new Vector3(vtx3.x, vtx3.y, 0.0f);
              meshBuf_.vertices[vtxBase+1] = new Vector3(vtx4.x, vtx4.y, 0.0f);
              meshBuf_.vertices[vtxBase+2] = new Vector3(vtx2.x, vtx2.y, 0.0f);
              meshBuf_.vertices[vtxBase+3] = new Vector3(vtx1.x, vtx1.y, 0.0f);
              break;
            case CharRot.VFlip:
              meshBuf_.vertices[vtxBase]   = new Vector3(vtx1.x, vtx1.y, 0.0f);
              meshBuf_.vertices[vtxBase+1] = new Vector3(vtx2.x, vtx2.y, 0.0f);
              meshBuf_.vertices[vtxBase+2] = new Vector3(vtx4.x, vtx4.y, 0.0f);
              meshBuf_.vertices[vtxBase+3] = new Vector3(vtx3.x, vtx3.y, 0.0f);
              break;
          }

          // ＵＶ作成
          meshBuf_.uv[vtxBase] = new Vector2(posv1.x, posv2.y);
          meshBuf_.uv[vtxBase+1] = new Vector2(posv1.x, posv1.y);
          meshBuf_.uv[vtxBase+2] = new Vector2(posv2.x, posv2.y);
          meshBuf_.uv[vtxBase+3] = new Vector2(posv2.x, posv1.y);
          if (isLinkCharExist && meshBuf_.linkUv != null)
          {
            meshBuf_.linkUv[vtxBase]    = new Vector2(uv0.x, uv1.y);
            meshBuf_.linkUv[vtxBase+1]  = new Vector2(uv0.x, uv0.y);
            meshBuf_.linkUv[vtxBase+2]  = new Vector2(uv1.x, uv1.y);
            meshBuf_.linkUv[vtxBase+3]  = new Vector2(uv1.x, uv0.y);
          }

          // 頂点カラー設定

          // フォント文字色
          Color charColor;
          // Linked glyphs ignore their color tag. They use linkOnColor_ when their link index
          // equals linkOpeIndex_, and linkOffColor_ otherwise.
          if (meshBuf_.charInfoes[i].charLinkIndex < 0)
          {
            charColor = meshBuf_.charInfoes[i].charColor;
          }
          else if (meshBuf_.charInfoes[i].charLinkIndex == linkOpeIndex_)
          {
            charColor = linkOnColor_;
          }
          else
          {
            charColor = linkOffColor_;
          }
          // An alpha of -1 means no color tag, so the Font color is used whole. A tag color keeps
          // its own RGB and takes only the Font alpha, so a tagged color under a Font color with
          // alpha 0.5 draws at half its alpha.
          if (charColor.a < 0)
          {
            charColor = color_;
          }
          else
          {
            charColor.a = charColor.a * color_.a;
          }
          // The same product with vtxColor_ goes into all four corners, so each glyph has one flat
          // color.
          for (int j = 0; j < 4; j++)
          {
            col_Prim.r = charColor.r * vtxColor_.r;
            col_Prim.g = charColor.g * vtxColor_.g;
            col_Prim.b = charColor.b * vtxColor_.b;
            col_Prim.a = charColor.a * vtxColor_.a;
            meshBuf_.colors[vtxBase + j] = col_Prim;
          }

          // エッジカラー
          if (meshBuf_.charInfoes[i].isCharEdge == 0 || (meshBuf_.charInfoes[i].isCharEdge < 0 && !isEdge_))
          {
            // The outline is off when the edge tag says false, or when there is no tag and isEdge_
            // is false. noEdgeColor_ has alpha 0, so that quad is invisible in the edge mesh. Any
            // glyph that does get an outline sets isEdgeMesh, and only then is the edge object
            // shown.
            charColor = noEdgeColor_;
          }
          else
          {
            charColor = meshBuf_.charInfoes[i].charEdgeColor;
            if (charColor.a < 0)
            {
              charColor = edgeColor_;
            }
            else
            {
              charColor.a = charColor.a * edgeColor_.a;
            }
            // エッジカラーフラグをセット
            isEdgeMesh = true;
          }
          for (int j = 0; j < 4; j++)
          {
            col_Prim.r = charColor.r * vtxColor_.r;
            col_Prim.g = charColor.g * vtxColor_.g;
            col_Prim.b = charColor.b * vtxColor_.b;
            col_Prim.a = charColor.a * vtxColor_.a;
            meshBuf_.edgeColors[vtxBase + j] = col_Prim;
          }

          // Once any link exists, link colors are written for every glyph, with noLinkColor_ at
          // alpha 0 for unlinked glyphs, so the link mesh stays aligned with the glyph quads.
          if (isLinkCharExist)
          {
            // リンク判別部分の頂点カラー
            if (meshBuf_.charInfoes[i].charLinkIndex < 0)
            {
              charColor = noLinkColor_;
            }
            else
            {
              if (meshBuf_.charInfoes[i].charLinkIndex == linkOpeIndex_)
              {
                charColor = linkOnColor_;
              }
              else
              {
                charColor = linkOffColor_;
              }
              if (charColor.a < 0)
              {
                charColor = color_;
              }
              else
              {
                charColor.a = charColor.a * color_.a;
              }
              // リンクカラーフラグをセット
              isLinkMesh = true;
            }
            if (meshBuf_.linkColors != null)
            {
              for (int j = 0; j < 4; j++)
              {
                col_Prim.r = charColor.r * vtxColor_.r;
                col_Prim.g = charColor.g * vtxColor_.g;
                col_Prim.b = charColor.b * vtxColor_.b;
                col_Prim.a = charColor.a * vtxColor_.a;
                meshBuf_.linkColors[vtxBase + j] = col_Prim;
              }
            }
          }

          // 有効な文字数を増やす
          charNum_Effective++;
        }

        // 描画順を作成
        for (int i = 0; i < charNum_Effective; i++)
        {
          // Each quad is drawn as two triangles, 0-1-2 and 2-1-3, over the slot order above.
          int triBase = 6 * i;
          int vtxBaseBase = 4 * i;
          meshBuf_.triangles[triBase]    = vtxBaseBase + 0;
          meshBuf_.triangles[triBase+1]  = vtxBaseBase + 1;
          meshBuf_.triangles[triBase+2]  = vtxBaseBase + 2;
          meshBuf_.triangles[triBase+3]  = vtxBaseBase + 2;
          meshBuf_.triangles[triBase+4]  = vtxBaseBase + 1;
          meshBuf_.triangles[triBase+5]  = vtxBaseBase + 3;
        }

        // With the cache set here, the next SetupDisp skips this work until the records or the
        // color inputs change.
        meshBuf_.CacheParam(color_, edgeColor_, vtxColor_, isEdge_, linkOpeIndex_);
        meshBuf_.isMeshCached = true;
      }

      // コンテンツメッシュ処理
      mesh.Clear();
      // Unity meshes take whole arrays, so the used part of the larger buffers is copied into
      // arrays of exact size. The edge and link meshes then share these copies.
      Vector3[] vertices_Prim = new Vector3[charNum_Effective * 4];
      Vector2[] uv_Prim       = new Vector2[charNum_Effective * 4];
      Color[]   colors_Prim   = new Color[charNum_Effective * 4];
      int[]     triangles_Prim= new int[charNum_Effective * 6];
      Array.Copy(meshBuf_.vertices,  vertices_Prim,  charNum_Effective * 4);
      Array.Copy(meshBuf_.uv,        uv_Prim,        charNum_Effective * 4);
      Array.Copy(meshBuf_.colors,    colors_Prim,    charNum_Effective * 4);
      Array.Copy(meshBuf_.triangles, triangles_Prim, charNum_Effective * 6);
      mesh.vertices   = vertices_Prim;
      mesh.uv         = uv_Prim;
      mesh.colors     = colors_Prim;
      mesh.triangles  = triangles_Prim;
      mesh.RecalculateNormals();
      mesh.RecalculateBounds();
      mesh.Optimize();
      mesh.MarkDynamic();

      // エッジ描画
      if (isEdgeMesh)
      {
        // ゲームオブジェクトON/OFF制御
        edgeObj_.SetActive(true);
        // The edge mesh reuses the glyph vertices, UVs and triangles with the outline colors. Its
        // material carries the dilated atlas, so the same UVs sample the enlarged shapes.
        edgeObj_.layer = dispObj_.GetGameObject().layer;

        // メッシュ作成
        mesh = edgeMeshFilter_.mesh;
        mesh.Clear();
        Color[] edgeColors_Prim = new Color[charNum_Effective * 4];
        Array.Copy(meshBuf_.edgeColors, edgeColors_Prim, charNum_Effective * 4);
        mesh.vertices   = vertices_Prim;
        mesh.uv         = uv_Prim;
        mesh.colors     = edgeColors_Prim;
        mesh.triangles  = triangles_Prim;
      }
      else
      {
        // ゲームオブジェクトON/OFF制御
        edgeObj_.SetActive(false);
      }

      // リンク操作に必要な判別部描画
      if (isLinkMesh && meshBuf_.linkUv != null && meshBuf_.linkColors != null)
      {
        // ゲームオブジェクトON/OFF制御
        linkObj_.SetActive(true);
        // The link mesh reuses the glyph quads but samples the underscore strip, so each linked
        // glyph gets a bar over its full quad, colored by its link state.
        linkObj_.layer = dispObj_.GetGameObject().layer;

        // メッシュ作成
        mesh = linkMeshFilter_.mesh;
        mesh.Clear();
        Vector2[] linkUv_Prim     = new Vector2[charNum_Effective * 4];
        Color[]   linkColors_Prim = new Color[charNum_Effective * 4];
        Array.Copy(meshBuf_.linkUv,     linkUv_Prim,     charNum_Effective * 4);
        Array.Copy(meshBuf_.linkColors, linkColors_Prim, charNum_Effective * 4);
        mesh.vertices   = vertices_Prim;
        mesh.uv         = linkUv_Prim;
        mesh.colors     = linkColors_Prim;
        mesh.triangles  = triangles_Prim;
      }
      else
      {
        // ゲームオブジェクトON/OFF制御
        linkObj_.SetActive(false);
      }
    }

    /// <summary>Unicode文字列をSJIS文字列に変換</summary>
    /// <param name="inputStr">SJISに変換する文字列</param>
    /// <returns>SJIS文字列</returns>
    private byte[] GetSjisByUnicode(string inputStr)
    {
      // The first conversion call passes no buffer and bytes set to -1. The count that comes back
      // in bytes sizes the array, plus one byte for the terminator written afterwards.
      int bytes = -1;
      int inputStrLength = inputStr.Length;
      String.ConvertUnicodeToSjis(null, ref bytes, inputStr, ref inputStrLength);
      byte[] byteStr = new byte[bytes + 1];
      String.ConvertUnicodeToSjis(byteStr, ref bytes, inputStr, ref inputStrLength);
      // DrawStringSjisWithIndex, ReadStringTagSjis and IsDrawFinished all stop at this trailing 0
      // byte.
      byteStr[bytes] = (byte)'\0';
      return byteStr;
    }
  }
}
