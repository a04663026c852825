/*
 * Holds one battle's result flags, turn and orb counts and four point components, and converts
 * them to and from a string-keyed dictionary for progress data. GetProgressData writes the same
 * eight keys that ParseProgressData reads back. Clear, CopyFrom and both dictionary methods each
 * list every property, so a new property must be added to all four.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// バトルポイント.
	/// </summary>
	public class BattlePointData
	{
		public BattlePointData()
		{
			// Starts every instance from the same zeroed state that Clear defines.
			Clear();
		}

		/// <summary>
		/// 勝利.
		/// </summary>
		public bool Win { get; set; }

		/// <summary>
		/// 決着勝利.
		/// </summary>
		public bool Victory { get; set; }

		/// <summary>
		/// ターン数.
		/// </summary>
		public int Turn { get; set; }

		/// <summary>
		/// Orb.
		/// </summary>
		public int Orb { get; set; }

		/// <summary>
		/// Win point.
		/// </summary>
		public int WinPoint { get; set; }

		/// <summary>
		/// Victory point.
		/// </summary>
		public int VictoryPoint { get; set; }

		/// <summary>
		/// Turn point.
		/// </summary>
		public int TurnPoint { get; set; }

		/// <summary>
		/// Orb point.
		/// </summary>
		public int OrbPoint { get; set; }

		/// <summary>
		/// 複製を作成する.
		/// </summary>
		public BattlePointData Clone()
		{
			// Clone gets its copy by building a fresh instance and delegating to CopyFrom, so
			// CopyFrom decides what is duplicated.
			BattlePointData result = new BattlePointData();
			solritor.Debug.Assert(result != null);
			result.CopyFrom(this);
			return result;
		}

		/// <summary>
		/// コピーする.
		/// </summary>
		public void CopyFrom(BattlePointData battlePoint)
		{
			// Reads the argument's properties directly, so passing null throws on the first read.
			Win = battlePoint.Win;
			Victory = battlePoint.Victory;
			Turn = battlePoint.Turn;
			Orb = battlePoint.Orb;
			WinPoint = battlePoint.WinPoint;
			VictoryPoint = battlePoint.VictoryPoint;
			TurnPoint = battlePoint.TurnPoint;
			OrbPoint = battlePoint.OrbPoint;
		}

		/// <summary>
		/// クリアする.
		/// </summary>
		public void Clear()
		{
			Win = false;
			Victory = false;
			Turn = 0;
			Orb = 0;
			WinPoint = 0;
			VictoryPoint = 0;
			TurnPoint = 0;
			OrbPoint = 0;
		}

		/// <summary>
		/// 合計ポイントを計算する.
		/// </summary>
		public int GetTotalPoint()
		{
			// A negative sum is clamped to zero: WinPoint 10 with TurnPoint -15 gives -5, which is
			// returned as 0.
			int result = WinPoint + VictoryPoint + TurnPoint + OrbPoint;
			if( result < 0 )
			{
				result = 0;
			}
			return result;
		}

		#region Dictionary

		/// <summary>
		/// 進捗データを取得.
		/// </summary>
		public IDictionary GetProgressData()
		{
			// Add throws on a repeated key, so each key must appear once.
			IDictionary result = new Dictionary<string, object>();
			result.Add( "win",      Win );
			result.Add( "victory",  Victory );
			result.Add( "turn",     Turn );
			result.Add( "orb",      Orb );
			result.Add( "winPoint",      WinPoint );
			result.Add( "victoryPoint",  VictoryPoint );
			result.Add( "turnPoint",     TurnPoint );
			result.Add( "orbPoint",      OrbPoint );
			
			return  result;
		}

		/// <summary>
		/// 進捗データを解析.
		/// </summary>
		public void ParseProgressData( IDictionary data )
		{
			// Null input leaves all current values untouched.
			if( data == null )
			{
				return;
			}
			
			// 勝利
			if( data.Contains( "win" ) )
			{
				Win = bool.Parse( data["win"].ToString() );
			}
			
			// 決着勝利
			if( data.Contains( "victory" ) )
			{
				Victory = bool.Parse( data["victory"].ToString() );
			}
			
			// ターン数
			if( data.Contains( "turn" ) )
			{
				Turn = int.Parse( data["turn"].ToString() );
			}
			
			// Orb
			if( data.Contains( "orb" ) )
			{
				Orb = int.Parse( data["orb"].ToString() );
			}
			
			// Win point.
			if( data.Contains( "winPoint" ) )
			{
				WinPoint = int.Parse( data["winPoint"].ToString() );
			}
			
			// Victory point.
			if( data.Contains( "victoryPoint" ) )
			{
				VictoryPoint = int.Parse( data["victoryPoint"].ToString() );
			}
			
			// Turn point.
			if( data.Contains( "turnPoint" ) )
			{
				TurnPoint = int.Parse( data["turnPoint"].ToString() );
			}
			
			// Orb point.
			if( data.Contains( "orbPoint" ) )
			{
				OrbPoint = int.Parse( data["orbPoint"].ToString() );
			}
		}
		
		#endregion
	}
}
