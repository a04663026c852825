/*
 * Draws a full-screen quad in Unity whose opacity and texture half follow a signed fade ratio. The
 * constructor creates the GameObject, mesh filter, mesh and material, then sizes and builds the
 * quad once. Callers set visibility, depth and ratio, and each Update re-reads the resolution and
 * rebuilds the mesh from those fields. PreDestroy releases the material, mesh and GameObject.
 */
using UnityEngine;

namespace Pelrania
{ public class FadeBg
  { private solritor.DispObject dispObj_;
    private bool isDisp_;
    private float fadePosZ_;
    /// <summary>
    /// Signed fade amount: it is clamped to -1..1 when drawn, its sign picks the texture half, its
    /// magnitude is the alpha, and exactly zero hides the quad.
    /// </summary>
    private float fadeRatio_;

    private Vector2 reso_;
    /// <summary>
    /// Divisor that turns the resolution into the quad's world scale.
    /// </summary>
    private float resoCo_;

    public FadeBg()
    { Init();
    }
    public void PreDestroy()
    { Term();
    }
    public void Update()
    { SetupResolution();
      SetupDisp();
    }
    public void SetDisp(bool isDisp)
    { SetDisp(isDisp, false);
    }
    public void SetDisp(bool isDisp, bool isImmediately)
    { isDisp_ = isDisp;
      // Without isImmediately the new visibility only reaches the renderer on the next Update,
      // where SetupBgDisp also hides it while the ratio is zero.
      if( isImmediately && dispObj_ != null )
      { dispObj_.GetMeshRenderer().enabled = isDisp_;
      }
    }
    public void SetPosZ(float posZ)
    { fadePosZ_ = posZ;
    }
    public void SetFadeRatio(float fadeRatio)
    { fadeRatio_ = fadeRatio;
    }

    //
    // 以下内部メソッド
    //
    private void Init()
    { dispObj_ = null;
      isDisp_ = true;
      fadePosZ_ = 0f;
      fadeRatio_ = 0f;
      CreateBgDisp();
      // 最初にリサイズ処理を呼ばないといけない
      SetupResolution();
      // Needs reso_ and resoCo_ already read, since resoCo_ is still zero before SetupResolution
      // and the scale division would give infinity or NaN.
      SetupDisp();
    }
    private void Term()
    { DestroyBgDisp();
    }
    private void SetupDisp()
    { SetupBgDisp();
    }

    // 表示オブジェクトを生成する
    private void CreateBgDisp()
    { dispObj_ = new solritor.DispObject();
      solritor.Debug.Assert( dispObj_ != null );
      // ゲームオブジェクトを生成
      var obj = new GameObject( "FadeBg_" );
      dispObj_.SetGameObject( obj );
      dispObj_.SetTransform( obj.transform );
      // メッシュフィルターを作る
      var meshFilter = obj.AddComponent<MeshFilter>();
      // Meshを作る
      meshFilter.mesh = new Mesh();
      dispObj_.SetMesh( meshFilter.mesh );
      dispObj_.SetMeshFilter( meshFilter );
      // メッシュレンダラーを作る
      var renderer = obj.AddComponent<MeshRenderer>();
      // マテリアルを作る
      renderer.sharedMaterial = new Material( Shader.Find("Custom/TransTex_VtxColor") );
      renderer.sharedMaterial.mainTexture = Resources.Load( "common/fade_01") as Texture2D;
      renderer.sharedMaterial.mainTexture.wrapMode  = TextureWrapMode.Repeat;
      renderer.sharedMaterial.mainTexture.filterMode = FilterMode.Point;
      renderer.sharedMaterial.color = Color.white;
      // メッシュレンダラーを登録する
      dispObj_.SetMeshRenderer( renderer );
    }
    // 表示オブジェクトを破棄する
    private void DestroyBgDisp()
    {
      // Material and mesh are destroyed explicitly because destroying the GameObject does not free
      // assets created with new; nulling dispObj_ makes later calls return early and a second Term
      // do nothing.
      if( dispObj_ != null )
      {        // メッシュレンダラーを破棄する
        var meshRenderer = dispObj_.GetMeshRenderer();
        if( meshRenderer != null )
        { Object.Destroy( meshRenderer.sharedMaterial );
          meshRenderer.sharedMaterial = null;
          Object.Destroy( meshRenderer );
          dispObj_.SetMeshRenderer(null);
        }
        // メッシュフィルターを破棄する
        var meshFilter = dispObj_.GetMeshFilter();
        if( meshFilter != null )
        { Object.Destroy( meshFilter.mesh );
          meshFilter.mesh = null;
          dispObj_.SetMesh(null);
          Object.Destroy( meshFilter );
          dispObj_.SetMeshFilter(null);
        }
        // ゲームオブジェクトを破棄する
        var obj = dispObj_.GetGameObject();
        if( obj != null )
        { Object.Destroy( obj );
          dispObj_.SetGameObject(null);
          dispObj_.SetTransform(null);
        }
        dispObj_ = null;
      }
    }

    //画面全面に表示するポリゴンを作成する
    private void SetupBgDisp()
    {
      if( dispObj_ == null ){ return; }
      
      // ワールド座標
      var worldPos = new Vector3(0f,0f,fadePosZ_);
      var meshPos  = Vector3.zero;
      // The mesh spans -0.5..0.5, so the world size equals the scale; e.g. 1280x720 with a divisor
      // of 100 gives a 12.8 x 7.2 quad.
      var worldScale = new Vector3( reso_.x/resoCo_, reso_.y/resoCo_, 1 );
      dispObj_.SetupTransformTRS(worldPos,meshPos,worldScale,false);
      
      var mesh     = dispObj_.GetMesh();

      var baseScale = 1;
      float ratio = fadeRatio_;
      // Out-of-range ratios saturate, e.g. 1.5 becomes 1 and -3 becomes -1.
      if( ratio < -1 )
      { ratio = -1;
      }
      else
      if( ratio > 1 )
      { ratio = 1;
      }

      var render   = dispObj_.GetMeshRenderer();
      // When hidden it returns before rebuilding, so the mesh keeps its last geometry until shown
      // again.
      var isDisp = isDisp_ && !(fadeRatio_ == 0);
      render.enabled = isDisp;
      if( !isDisp )
      { return;
      }

      var vertices = new Vector3[]
      { // vertex
        new Vector3(-baseScale*0.5f, -baseScale*0.5f, 0.0f),
        new Vector3(-baseScale*0.5f,  baseScale*0.5f, 0.0f),
        new Vector3( baseScale*0.5f, -baseScale*0.5f, 0.0f),
        new Vector3( baseScale*0.5f,  baseScale*0.5f, 0.0f)
      };
      // A positive ratio samples the right half of the texture (u 0.5..1) and a zero or negative
      // one the left half; e.g. 0.7 gives u 0.5 with alpha 0.7, and -0.3 gives u 0 with alpha 0.3.
      var u = ratio > 0 ? 0.5f : 0f;
      var uv = new Vector2[]
      { // uv : gradation texture is horizontal type
        new Vector2(u+0f,  0f),  // 〜0 : 0 is plane black, 1 is gradation 
        new Vector2(u+0f,  1f),  // 〜1 : must be set v as 0
        new Vector2(u+0.5f,0f),  // 0〜 : 0 is gradation  , 1 is plane black
        new Vector2(u+0.5f,1f),  // 〜1 : must be set v as 0
      };
      var col = new Color( 1, 1, 1, Mathf.Abs(ratio) );
      var colors = new Color[]
      { // color
        col,
        col,
        col,
        col,
      };

      // Triangles 0-1-2 and 2-1-3 cover the quad.
      var triangles = new int[]
      { // index
        0, 1, 2, 2, 1, 3
      };
      
      // Triangles are assigned after vertices because Unity checks indices against the current
      // vertex count.
      mesh.Clear();
      mesh.vertices  = vertices;
      mesh.uv        = uv;
      mesh.colors    = colors;
      mesh.triangles = triangles;
      mesh.RecalculateNormals();
      mesh.RecalculateBounds();
      mesh.Optimize();
      mesh.MarkDynamic();
    }
    
    private void SetupResolution()
    {
      // Read on every Update so the quad follows resolution changes.
      reso_   = GameConst.GetResolution();
      resoCo_ = GameConst.GetResolutionRatio(); 
    }

  }
}
