/*
 * Builds a row of four battle orbs under one container GameObject, lays them out side by side
 * within size_, and tracks an acquired-orb count. Init creates the container before the orbs so
 * each orb can be attached to it. Update calls SetupDisp, which moves the container and then
 * repositions, resizes and updates every orb. PreDestroy must run before the object is dropped so
 * the orbs and the GameObject are destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using solritor;
using Debug = solritor.Debug;


namespace Pelrania
{
	public class BattleOrbStocker : BattleModel
	{
		// 管理データ.
		DispObject				dispObj_;
		List<BattleOrb>			orbs_;
		/// <summary>
		/// Kept between 0 and the orb count by SetAcquiredOrbNum.
		/// </summary>
		int						acquiredOrbNum_;
		/// <summary>
		/// When true, SetupOrbDisp mirrors the layout so orb 0 sits at the right end instead of the
		/// left.
		/// </summary>
		bool					isReverseOrder_;

		// コンストラクタ.
		public BattleOrbStocker( BattleOrbStocker shareStocker, int layer = 0 )
		{
			Init( shareStocker, layer );
		}
		
		// pre デストラクタ.
		// リソーステーブルの解放など.デストラクタを呼ぶ前にコールして下さい.
		public override void PreDestroy()
		{
			Term();
		}
		
		public override void Update()
		{	
			SetupDisp();
		}
		
		public override void SetDisp( bool isDisp ){ SetDisp( isDisp, false ); }
		
		/// <summary>
		/// Also pushes the flag and the immediate option to each orb. SetupOrbDisp later reapplies
		/// isDisp_ to the orbs without the immediate option.
		/// </summary>
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_ = isDisp;
			
			if( orbs_ != null ){
				int i, max;
				max = orbs_.Count;
				for( i = 0; i < max; i++ ){
					orbs_[i].SetDisp( isDisp, isImmediately );
				}
			}
		}
		
		////////////////////////////////////////////////////////
		// 以下, privateメソッド.

		// ディスプレイ情報セットアップ.
		protected override void SetupDisp()
		{
			if( dispObj_ != null && isDisp_ == true ){
				// The container is moved only while shown; the orbs are still laid out below even
				// when hidden.
				dispObj_.SetupTransformPos( pos_, false ); 
			}	
			
			SetupOrbDisp();	
		}
		

		/////////////////////////////////////////////
		// 初期化.
		void Init( BattleOrbStocker shareStocker, int layer )
		{
			dispObj_ = new DispObject();
			Debug.Assert( dispObj_ != null );	
			
			GameObject go;
			go = new GameObject( "BattleOrbStocker_" );
			go.layer = layer;					
			dispObj_.SetGameObject( go );
			dispObj_.SetTransform( go.transform );
			
			// オーブ生成.
			CreateOrb( shareStocker, layer );

			isDisp_ = true;
			isOperate_ = false;
			pos_ = Vector3.zero;  
			// size_ starts at zero, so the orbs have zero width until a size is set elsewhere.
			size_ = Vector2.zero;
			
			acquiredOrbNum_ = 0;
			isReverseOrder_ = false;
		}

		
		/////////////////////////////////////////////
		// アーリーデストラクタ.
		void Term()
		{
			DestroyOrb();
			
			if( dispObj_ != null ){
				GameObject go;
				go = dispObj_.GetGameObject();
				if( go != null ){
					GameObject.Destroy( go );
					dispObj_.SetGameObject( null );
					dispObj_.SetTransform( null );
				}
				dispObj_ = null;
			}
		}
		
		
		/////////////////////////////////////////////
		// オーブ生成.
		void CreateOrb( BattleOrbStocker shareStocker, int layer )
		{
			orbs_ = new List<BattleOrb>();
			Debug.Assert( orbs_ != null );
			
			BattleOrb orb;
			for( int i = 0; i < 4; ++i ){
				if( i == 0 ){
					// Orb 0 takes the other stocker's first orb as its share source, or null when
					// there is no stocker or it has no orbs.
					BattleOrb shareOrb = (shareStocker != null && shareStocker.GetOrbNum() > 0)? shareStocker.GetOrb( 0 ): null;
					orb = new BattleOrb( shareOrb, layer );
					Debug.Assert( orb != null );
				}else{
					// Orbs 1 to 3 share with this stocker's own orb 0, which is why orb 0 must be
					// added first.
					orb = new BattleOrb( orbs_[0], layer );
					Debug.Assert( orb != null );
				}
				orbs_.Add( orb );
				
				if( dispObj_ != null ){
					orb.SetParentGameObject( dispObj_.GetGameObject() );
				}
				orb.SetPos( Vector3.zero );
				orb.SetSize( Vector2.zero );
				orb.StartAnim( BattleModel.AnimType.OrbFrame_Empty );
			}			
		}
		
		/////////////////////////////////////////////
		// オーブ解放.
		void DestroyOrb()
		{
			if( orbs_ != null ){
				// Each orb gets PreDestroy before it is removed from the front, until the list is
				// empty.
				while( orbs_.Count > 0 ){
					if( orbs_[0] != null ){
						orbs_[0].PreDestroy();
						orbs_[0] = null;
					}
					orbs_.RemoveAt( 0 );
				}
				Debug.Assert( orbs_.Count <= 0 );
				orbs_ = null;
			}
		}
			
		// オーブディスプレイセットアップ.
		void SetupOrbDisp()
		{
			if( orbs_ == null ){
				return;
			}
			
			int i, max;
			max = orbs_.Count;
			
			for( i = 0; i < max; i++ ){
				orbs_[i].SetDisp( isDisp_ );
				if( isReverseOrder_ == true ){
					// With four orbs and size_.x = 200, the offsets are (i - 1.5) * 50, giving
					// -75, -25, 25 and 75. The reversed branch negates these, so orb 0 lands at
					// +75.
					orbs_[i].SetPos( new Vector3( size_.x * -(i - ((max - 1) * 0.5f)) / max, 0.0f, 0.0f ) );
				}else{
					orbs_[i].SetPos( new Vector3( size_.x * (i - ((max - 1) * 0.5f)) / max , 0.0f, 0.0f ) );
				}
				orbs_[i].SetSize( new Vector2( size_.x / max, size_.y ) );
				orbs_[i].Update();
			}
		}
		
		
		
		/////////////////////////////////////////////
		// 以下, publicメソッド.

		// オーブ数を参照.
		public int GetOrbNum()
		{
			if( orbs_ != null ){
			    return orbs_.Count;
			}
			
			return 0;
		}
		
		
		/////////////////////////////////////////////
		// オーブを参照.
		public BattleOrb GetOrb( int index )
		{
			if( orbs_ != null ){
				if( index >= 0 && index < orbs_.Count ){
				    return orbs_[index];
				}
			}
			
			return null;
		}
		
		
		/////////////////////////////////////////////
		// オーブ位置を参照.
		public Vector3 GetOrbPos( int index )
		{
			Vector3 pos;
			pos = pos_;
			BattleOrb orb = GetOrb( index );
			if( orb != null ){
				// Adds the orb's offset to the stocker position. An out-of-range index returns
				// pos_ unchanged.
				pos += orb.GetPos();
			}
			
			return pos;
		}
		
		
		
		public int GetAcquiredOrbNum()
		{
			return acquiredOrbNum_;
		}
		public void SetAcquiredOrbNum( int acquiredOrbNum )
		{
			// With four orbs, a value of 6 becomes 4 and -1 becomes 0.
			acquiredOrbNum_ = Mathf.Clamp( acquiredOrbNum, 0, GetOrbNum() );
		}
		
		
		public bool IsReverseOrder()
		{
			return isReverseOrder_;
		}
		public void SetReverseOrder( bool isReverseOrder )
		{
			isReverseOrder_ = isReverseOrder;
		}
		
		/////////////////////////////////////////////
		// ディスプレイ用適正画像サイズを参照.
		public Vector2 GetSuitableDispSize()
		{
			Vector2 size;
			Vector2 orbSize;
			orbSize = BattleOrb.GetSuitableDispSize();
			// The width is one orb's suitable width times the orb count; the height is that of a
			// single orb.
			size.x = orbSize.x * GetOrbNum();
			size.y = orbSize.y;
			return size;
		}
	}
}
