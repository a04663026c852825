/*
 * Holds one town collision map as a packed bit grid. Create builds the single instance, Load reads
 * a size header and cell bits from a text asset into 32-bit words, IsAtari answers point queries
 * in coordinates centred on the map, and Destroy unloads the grid. Each word packs a block 8 cells
 * wide and 4 rows tall, with one byte per row.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 街フィールドのあたり判定管理.
	/// </summary>
	public class TownAtariMng
	{

		/// <summary>
		/// シングルトンインスタンス.
		/// </summary>
		private static TownAtariMng		instance_;

		/// <summary>
		/// あたり判定グリッド.
		/// </summary>
		private uint[, ]				atariGrid_;

		/// <summary>
		/// マップサイズX.
		/// </summary>
		private int						gridSizeX_;

		/// <summary>
		/// マップサイズY.
		/// </summary>
		private int						gridSizeY_;


		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public	TownAtariMng()
		{
		}

		/// <summary>
		/// 生成
		/// </summary>
		public static TownAtariMng	Create()
		{
			// A second Create logs an error and returns the existing instance instead of replacing
			// it.
			if( instance_ != null )
			{
				solritor.Debug.Error( "シングルトンオブジェクトTownAtariMngを多重生成" );
				return instance_;
			}
			instance_ = new TownAtariMng();

			// 初期化.
			instance_.Init();
			return instance_;
		}

		/// <summary>
		/// 破棄
		/// </summary>
		public static void	Destroy()
		{
			if( instance_ == null ){
				return;
			}

			// 終了
			instance_.Term();
			instance_ = null;
		}

		/// <summary>
		/// インスタンス取得
		/// </summary>
		public static TownAtariMng	GetInstance()
		{
			return instance_;
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void Init()
		{
			atariGrid_	= null;
			gridSizeX_	= 0;
			gridSizeY_	= 0;
		}

		/// <summary>
		/// 終了.
		/// </summary>
		private void Term()
		{
			Unload();
		}

		/// <summary>
		/// あたり判定情報読み込み
		/// </summary>
		public void Load( string path )
		{
			Unload();

			var textAsset = DataLoader.GetAsset<TextAsset>( path );
			var data = textAsset.bytes;

			// The first eight bytes hold width and height as little-endian 32-bit integers, and
			// the cell bits follow from offset 8.
			gridSizeX_ = ( data[ 0 ] + ( data[ 1 ] << 8 ) + ( data[ 2 ] << 16 ) + ( data[ 3 ] << 24 ) );
			gridSizeY_ = ( data[ 4 ] + ( data[ 5 ] << 8 ) + ( data[ 6 ] << 16 ) + ( data[ 7 ] << 24 ) );

			atariGrid_ = new uint[ gridSizeY_ >> 2, gridSizeX_ >> 3 ];
			solritor.Debug.Assert( atariGrid_ != null );

			for( int y = 0; y < gridSizeY_; ++y ){
				int ny = ( gridSizeY_ - 1 - y ); // 配列に入る情報は反転（180度？）した状態で入っているので、それっぽい情報にする。
				for( int x = 0; x < gridSizeX_; x += 8 ){
					// Each source byte holds 8 horizontal cells of one row, read from bit offset
					// width*y+x. It is shifted into the byte slot given by ny mod 4, so row ny=6
					// fills bits 16 to 23.
					byte a = data[ 8 + ( ( gridSizeX_ * y + x ) >> 3 ) ];
					if( ( y & ( 8 - 1 ) ) == 0 ){
						atariGrid_[ ny >> 2, x >> 3 ] = ( ( uint )a << ( ( ny & ( 4 - 1 ) ) * 8 ) );
					}
					else{
						atariGrid_[ ny >> 2, x >> 3 ] |= ( ( uint )a << ( ( ny & ( 4 - 1 ) ) * 8 ) );
					}
				}
			}
		}

		/// <summary>
		/// あたり判定情報を破棄.
		/// </summary>
		public void Unload()
		{
			atariGrid_ = null;
		}

		/// <summary>
		/// あたり判定.
		/// </summary>
		public bool IsAtari( float x, float y )
		{
			return IsAtari( ( int )x, ( int )y );
		}

		/// <summary>
		/// あたり判定.
		/// </summary>
		public bool IsAtari( int x, int y )
		{
			// Adding half the size maps (0,0) to the grid centre. With a 64 by 32 map, the point
			// (-30,5) becomes cell (2,21).
			x = ( x + ( gridSizeX_ >> 1 ) );
			y = ( y + ( gridSizeY_ >> 1 ) );
			if( 0 <= x && x < gridSizeX_ && 0 <= y && y < gridSizeY_ )
			{
				if( atariGrid_ != null )
				{
					// A cleared bit means a hit. In the example, cell (2,21) reads word [5,0], bit
					// 2 + (21 mod 4)*8 = 10.
					return ( ( atariGrid_[ y >> 2, x >> 3 ] & ( 1 << ( ( x & ( 8 - 1 ) ) + ( y & ( 4 - 1 ) ) * 8 ) ) ) == 0 );
				}
				else
				{
					// With no grid loaded, in-range points report no hit.
					return false;
				}
			}
			// Points outside the map always count as a hit.
			return true;
		}


		/// <summary>
		/// 指定ポイントの周辺のあたり判定情報をコンソールに出力する.
		/// </summary>
		public void DumpAtari( float x, float y )
		{
			DumpAtari( ( int )x, ( int )y );
		}

		/// <summary>
		/// 指定ポイントの周辺のあたり判定情報をコンソールに出力する.
		/// </summary>
		public void DumpAtari( int x, int y )
		{
			string tmp = string.Empty;

			x = ( x + ( gridSizeX_ >> 1 ) );
			y = ( y + ( gridSizeY_ >> 1 ) );
			int endX = ( x >> 3 );
			int endY = ( y >> 2 );
			// The dump covers 9 word rows by 5 word columns, starting 4 rows above and 2 columns
			// left of the word holding the point.
			int sx = ( endX - 2 );
			int sy = ( endY - 4 );
			for( int iy = sy; iy <= ( sy + 8 ); ++iy ){
				for( int ix = sx; ix <= ( sx + 4 ); ++ix ){
					tmp += " " + atariGrid_[ iy, ix ].ToString( "X8" );
				}
				tmp += "\n";
			}
			UnityEngine.Debug.Log( "bit:x=" + ( x & 7 ).ToString() + "y=" + ( y & 3 ).ToString() + "\n" + tmp );
		}
	}
}
