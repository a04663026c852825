/*
 * Holds the battle AI's action-choosing helpers and the small data types they use. SetupCover,
 * SetupSealGroup, SetupBoostGroup and SetupCollectGroup each try candidate skill groups in a fixed
 * order and return true once one action has been set up, or false if none could be. The side being
 * decided is chosen by isAiAlly_, and party index 0 is the ally side while 1 is the other side.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
  public partial class BattleScene
  {
		/// <summary>
		/// Per-actor stage data. ChangeStep always zeroes stepCount, so each new step starts with a
		/// fresh count, and ClearStep returns to step 0.
		/// </summary>
		private class ActorInfo
		{
			public IBattleActor		actor;
			public BattleModel			model;
			public Effect			effect;
			public Vector3			pos;
			public Vector3			dir;
			public Vector3			statusPos;
			public Vector3			itemPos;
			public float			forwardRatio;
			public float			vanishRatio;
			public float			fleeRatio;
			public float			itemRatio;
			public int				step;
			public float			stepCount;

			public void ClearStep()
			{
				ChangeStep(0);
			}
			public void ChangeStep( int _step )
			{
				step		= _step;
				stepCount	= 0;
			}
		}
		private struct AliveStateCond
		{
			public BattleAliveState	aliveState;
			public int				aliveStateTurnMin;
			public int				aliveStateTurnMax;

			/// <summary>
			/// The turn bounds default to -1 when they are not given.
			/// </summary>
			public AliveStateCond( BattleAliveState _aliveState, int _aliveStateTurnMin = -1, int _aliveStateTurnMax = -1 )
			{
				aliveState			= _aliveState;
				aliveStateTurnMin	= _aliveStateTurnMin;
				aliveStateTurnMax	= _aliveStateTurnMax;
			}
		}
		private struct OrbStateCond
		{
			public BattleOrbState	orbState;
			public int				orbStateTurnMin;
			public int				orbStateTurnMax;

			public OrbStateCond( BattleOrbState _orbState, int _orbStateTurnMin = -1, int _orbStateTurnMax = -1 )
			{
				orbState			= _orbState;
				orbStateTurnMin		= _orbStateTurnMin;
				orbStateTurnMax		= _orbStateTurnMax;
			}
		}
		private struct ResistCond
		{
			public SkillElement		skillElement;
			public int				resistMin;
			public int				resistMax;

			/// <summary>
			/// Unlike the turn conditions, which default to -1, the resist bounds default to
			/// int.MinValue.
			/// </summary>
			public ResistCond( SkillElement _skillElement, int _resistMin = int.MinValue, int _resistMax = int.MinValue )
			{
				skillElement	= _skillElement;
				resistMin		= _resistMin;
				resistMax		= _resistMax;
			}
		}
		private enum State
		{
			None	=	0,
			Start	= 1,
			Net,
			RecordCheck,
			Bonus,
			LoadData, 
			Load,
			FinishCheck,
			EyecatchEnter,
			EyecatchMain,
			EyecatchLeave,
			Enter,
			Main,
			Abort,
			Leave,
			Result,
			ArenaBattleResult,
			ArenaFinalResult,
			PartyLeaveCheck,
			InventoryCheck,
			Unload,
			UnloadData,
			End,
			/// <summary>
			/// Num follows End, so its value is 23.
			/// </summary>
			Num,
		}

		private bool SetupCover( 
			List<BattleUty.SkillGroup> skillGroups = null, List<PlayerJob> myJobs = null, 
			float myHpMin = 0, float otherHpMax = 100, int myAgilityMin = 0 
			)
		{
			bool result = false;
			// This is the lowest agility among the other side's executable damage actions. A cover
			// actor slower than it is skipped below. It is 0 when that side has no such action,
			// which lets that agility check pass.
			int	allyActionAgilityMin = GetExecutableActionAgilityMin(!isAiAlly_, g_skillGroupsForDamage);

			//これは相手の行動"前"なので、相手のagilityを調べる
			var executableCoverPartyIndex = isAiAlly_ ? 0 : 1;

			int coverNum = GetExecutableCoverNum(isAiAlly_, skillGroups );
			if( coverNum <= 0 )
			{
				return result;
			}

			for( int i=0;i<coverNum;i++ )
			{
				int	coverIndex, coverSkillIndex;
				
				// i selects the i-th executable cover candidate, ranked by effect success rate,
				// and coverSkillIndex receives the skill to use.
				coverIndex = GetExecutableCoverIndexByEffectSuccessRate( isAiAlly_, i, out coverSkillIndex, skillGroups );
				//カバーする人を絞る場合
				if( myJobs != null && !myJobs.Contains( ((PlayerData)GetActorByIndex(executableCoverPartyIndex,coverIndex)).Job ))
				{
					continue;
				}
				if( GetHPRatioByIndex( executableCoverPartyIndex, coverIndex ) < myHpMin )
				{
					continue;
				}

				bool	requireCover = false;
				// Cover is only worthwhile if some other living member of the AI side has an HP
				// ratio at or below otherHpMax. The cover actor itself is excluded.
				for( int j = isAiAlly_ ? avatarNum_ : enemyNum_, k=0; k<j;k++ )
				{
					if( k == coverIndex )
					{
						continue;
					}
					if( !IsAlive(isAiAlly_,k) )
					{
						continue;
					}
					//相手のHP条件を設けることで被ダメを減らせるかもしれない
					if( GetHPRatioByIndex( executableCoverPartyIndex, k ) <= otherHpMax )
					{
						requireCover = true;
					}
				}
				if( !requireCover )
				{
					continue;
				}


				if( GetActorTotalAgility( GetActorByIndex(executableCoverPartyIndex,coverIndex) ) < myAgilityMin )
				{
					continue;
				}
				if( GetActorTotalAgility( GetActorByIndex(executableCoverPartyIndex,coverIndex) ) < allyActionAgilityMin )
				{
					continue;
				}
				
				//カバーするときは、カバー行動を上書き
				SetupActionStatus( isAiAlly_, coverIndex, coverSkillIndex );

				// Only the first candidate that passes every filter is used.
				result = true;
				break;
			}

			return result;
		}
		private int GetExecutableActionAgilityMin( bool ally, List<BattleUty.SkillGroup> skillGroups = null )
		{
			int	agilityMin = 0;
			int checkPartyIndex = ally ? 0 : 1;

			int executableActionNum = GetExecutableActionNum( ally, skillGroups );
			for( int i = 0; i<executableActionNum;i++ )
			{
				int	availableActorIindex, availableActionIndex;

				availableActorIindex = GetExecutableActionIndexByOrderInParty( ally, i, out availableActionIndex, skillGroups );

				int value = GetActorTotalAgility( GetActorByIndex( checkPartyIndex, availableActorIindex ) );
				// 0 doubles as the "unset" marker. The first action's agility is taken as it is,
				// and smaller values replace it later. For example, agilities 30, 12 and 20 give
				// 12.
				if( agilityMin <= 0 || value < agilityMin )
				{
					agilityMin = value;
				}
			}
			return	agilityMin;
		}

		private bool SetupSealGroup()
		{
			if( this.SetupSeal( g_skillGroupsForSeal, false ) )
			{
				return true;
			}
			return false;
		}
		private bool SetupBoostGroup()
		{
			if( this.SetupBoost( g_skillGroupsForBoost, false ) )
			{
				return true;
			}
			// Refresh skills are tried, with the flag set, only when no boost skill could be set
			// up.
			if( this.SetupBoost( g_skillGroupsForRefresh, true ) )
			{
				return true;
			}
			return false;
		}
		private int GetCollectTargetNum(bool ally)
		{
			if( IsArena() )
			{
				// In the arena, targets are counted by orb state. Elsewhere, knocked-out members
				// are counted.
				return GetBeableTargetNum( ally, orbStateConds:g_collectTargetOrbConds );
			}
			else
			{
				return GetKnockoutNum( ally );
			}
		}
		private bool SetupCollectGroup()
		{
			// With two or more targets on the other side, for example three knocked-out members
			// outside the arena, the all-target collect group is tried first. Otherwise the
			// single-target group goes first, and the other group is the fallback.
			if( this.GetCollectTargetNum(!isAiAlly_) >= 2 )
			{
				if( SetupCollect(g_skillGroupsForCollectAll) )
				{
					return true;
				}
				if( SetupCollect(g_skillGroupsForCollect) )
				{
					return true;
				}
			}
			else
			{
				if( SetupCollect(g_skillGroupsForCollect) )
				{
					return true;
				}
				if( SetupCollect(g_skillGroupsForCollectAll) )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// These delegate types are public and nested in BattleScene, so outside code names them
		/// through BattleScene, as in BattleScene.DecidingSkill.
		/// </summary>
		public delegate bool DecidingTarget(int partyIndex,int charaIndex,bool on);
		public delegate bool DecidingSkill(int allyIndex,string skillID);
		public delegate void OnResult();
  }
}
