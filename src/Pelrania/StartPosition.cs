/*
 * Places the player's party, attendant and scrolled background at a start point chosen by the spot
 * the player last entered. The entered spot is held in two event flags, which EnterSpot or
 * CancelSpot write and upload. Once Update finds that Setup has located the avatar or attendant
 * and the ScrollBg, SetStartPos reads those flags, picks a marker from startPoses_ and places
 * everything. isStarted_ then stops further work until the parent is deactivated. The static
 * helpers reach the component through GameObject.Find on the name StartPosition.
 */
using UnityEngine;
using System;

namespace Pelrania
{
public class StartPosition : MonoBehaviour
{
	/// <summary>
	/// Per-slot offsets from the start point for party members, indexed by their order in the
	/// party; slot 0 stands exactly on the point.
	/// </summary>
	static private Vector3[] offset_ = { new Vector3( 0.0f, 0.0f, 0.0f),
										 new Vector3( 50.0f, 20.0f, 0.0f),
										 new Vector3( -50.0f, 20.0f, 0.0f),
										 new Vector3( 20.0f, 40.0f, 0.0f)};
	private		AvatarController				myAvatar_ = null;
	private		AvatarController				myAttendant_ = null;
	private		ScrollBg				scrollBg_ = null;

	[SerializeField]
	private		bool							isStarted_ = false;

	[SerializeField]
	private		SpotType						spotType_ = SpotType.None;
	[SerializeField]
	private		string							spotID_ = string.Empty;
	[SerializeField]
	private StartPosInfo[] startPoses_;

	// 最後に使っていたスポットを保存
	private		static SpotType			lastEnterSpotType_ = SpotType.None;
	private		static string			lastEnterSpotID_ = string.Empty;

	/// <summary>
	/// 指定したスポットに入る
	/// </summary>
    public static void EnterSpot(SpotType spotType, string id)
    {
        EventFlag.Set("EnterSpotType", spotType.ToString());
		EventFlag.Set( "EnterSpotID", id);

        EventFlag.Upload(new System.Collections.Generic.List<string>(new string[] { "EnterSpotType", "EnterSpotID" }));
    }

	/// <summary>
	/// 指定したスポットに入るのをキャンセルする
	/// </summary>
    public static void CancelSpot()
    {
        EventFlag.Set("EnterSpotType", SpotType.None.ToString());
		EventFlag.Set( "EnterSpotID", string.Empty);

        EventFlag.Upload(new System.Collections.Generic.List<string>(new string[] { "EnterSpotType", "EnterSpotID" }));
    }

	/// <summary>
	/// 指定したスポットに入っているかを取る
	/// </summary>
    public static SpotType enterSpotType
    {
        get
        {
            string s = EventFlag.Get<string>("EnterSpotType");

            if (string.IsNullOrEmpty(s)) return SpotType.None;
            
            // An empty or missing flag means no spot; any other text must be a SpotType member
            // name, or Enum.Parse throws.
            return (SpotType)System.Enum.Parse(typeof(SpotType), s);
        }
    }
	
	/// <summary>
	/// 指定したスポットに入っているかのIDを取る
	/// </summary>
    public static string enterSpotID
    {
        get
        {
            return (EventFlag.Get<string>("EnterSpotID"));
        }
    }

	/// <summary>
	/// 最後に使ったスポットを取る
	/// </summary>
    public static SpotType lastEnterSpotType
    {
		get
		{
			return lastEnterSpotType_;
		}
    }

	/// <summary>
	/// 最後に使ったスポットのIDを取る
	/// </summary>
    public static string lastEnterSpotID
    {
		get
		{
			return lastEnterSpotID_;
		}
    }

	/// <summary>
	/// とりあえず手動で再度 Offset を設定する
	/// </summary>
	public static void	SetPos()
	{
        GameObject obj = GameObject.Find("StartPosition");
        if (obj)
        {
			StartPosition	pos = obj.GetComponent<StartPosition>();
			if( pos)
			{
				// Update returns at once if the party was already placed, so this only has an
				// effect before placement and once Setup succeeds.
				pos.Update();
			}
		}
	}

	/// <summary>
	/// 開始済み設定
	/// </summary>
	public static void	Started()
	{
        GameObject obj = GameObject.Find("StartPosition");
        if (obj)
        {
			StartPosition	pos = obj.GetComponent<StartPosition>();
			if( pos)
			{
				pos.isStarted_ = true;
			}
		}
	}

	public static void	SetPosPartyByGameObject( string gameObjectName)
	{
        GameObject obj = GameObject.Find("StartPosition");
        if (obj)
        {
			StartPosition	pos = obj.GetComponent<StartPosition>();
			if( pos)
			{
		        obj = GameObject.Find( gameObjectName);
		        if (obj)
		        {
					pos.SetPosParty( obj.transform.localPosition);
				}
			}
		}
	}

	void Start()
	{
	}
	
	void OnEnable()
	{
	}

	void OnDisable()
	{
		// Clearing isStarted_ only when the parent itself was deactivated makes the next Update
		// run placement again when the area is shown again.
		if(!transform.parent.gameObject.activeSelf)
		{
			isStarted_ = false;
		}
	}

	/// <summary>
	/// 初期化完了待ち
	/// </summary>
	void Update()
	{
		// すでに開始している時点で終了
		if( isStarted_)
		{
			return;
		}

		/// いくつかの設定が済むまで
		if( Setup())
		{
			/// 開始位置を設定する
			SetStartPos();

			isStarted_ = true;
		}
	}
	
	/// <summary>
	/// 各種リソース初期化待ち(trueが返ったらOK)
	/// </summary>
	private	bool	Setup()
	{
		// 自分のアバター
		if( !myAvatar_)
		{
			GameObject obj = GameObject.FindGameObjectWithTag("MyAvatar");
	        if (obj)
	        {
				myAvatar_ = obj.GetComponent<AvatarController>();
			}
		}

		// 自分の仲間
		if(!myAttendant_)
		{
			GameObject obj = GameObject.FindGameObjectWithTag("MyAttendant");
	        if (obj)
	        {
				myAttendant_ = obj.GetComponent<AvatarController>();
			}
		}
		
		// 背景スクロールコンポーネント
		if( !scrollBg_)
		{
	        GameObject obj = GameObject.Find("ScrollBg_");
	        if (obj)
	        {
				scrollBg_ = obj.GetComponent<ScrollBg>();
			}
		}
		
		// 各種リソースが確保できてる
		if( scrollBg_ && ( myAvatar_ || myAttendant_) && PlayerMng.GetInstance() != null)
		{
			// これ以外は設定完了
			return true;
		}
		
		// どれかが失敗すると終了
		return false;
	}
	
	/// <summary>
	/// 開始位置を設定する
	/// </summary>
    private void SetStartPos()
    {
        string s = EventFlag.Get<string>("EnterSpotType");
        if (string.IsNullOrEmpty(s))
		{
			spotType_ = SpotType.None;
		}
        else
		{
			spotType_ = (SpotType)System.Enum.Parse( typeof(SpotType), s);
		}
		spotID_ = EventFlag.Get<string>("EnterSpotID");

        Debug.Log("StartPosition.SetStartPos:Type=" + spotType_.ToString() + ", ID=" + spotID_);

		// Every avatar with a player ID is first scattered to a random position; SetSpotPosParty
		// then moves party members onto the start point.
		foreach( AvatarController avatar in AvatarController.avatarControllers)
		{
			if( avatar.playerID != string.Empty)
			{
				avatar.Stand( AvatarPos.GetRandom( avatar), true);
			}
		}
		SetSpotPosParty( spotType_, spotID_);
		
		// 今回スポットを保存
		lastEnterSpotType_ = spotType_;
		lastEnterSpotID_ = spotID_;
	}
	
	/// <summary>
	/// 部屋から戻ってきた時の、自分と仲間を配置をめんどくしないように
	/// </summary>
	private	void	SetSpotPosParty( SpotType type, string spotID)
	{
		// If no entry matches, the party is placed at the origin.
		Vector3		pos = new Vector3();
		
		// Later entries overwrite earlier ones, so array order decides. With entries {Room A,
		// None} and type Room, ID A, the None entry comes last and wins; a None entry placed first
		// acts only as a fallback.
		foreach( StartPosInfo info in startPoses_)
		{
			if( info.spotType == type && info.id == spotID)
			{
				pos = info.pos.transform.localPosition;
			}
			else if( info.spotType == SpotType.None)
			{
				pos = info.pos.transform.localPosition;
			}
		}
		
		SetPosParty( pos);
	}
	
	private	void	SetPosParty( Vector3 pos)
	{
		AvatarController	avatar = null;
		int	i;
		int	num = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
		for( i = 0; i < num; i++)
		{
			avatar = AvatarController.FindWithPlayerID( PlayerMng.GetInstance().PartyPlayers.GetPlayerIDByIndex(i));
			if( avatar)
			{
				avatar.Stand( pos + offset_[i], true);
				avatar.ChangeAI();
			}
		}

		// With no party players, only the own avatar is placed, directly on the point.
		if( num <= 0)
		{
			if( myAvatar_)
			{
				myAvatar_.Stand( pos, true);
			}
		}

		if( myAttendant_)
		{
			myAttendant_.Stand( pos + new Vector3( -30.0f, -60.0f, 0.0f), true);
		}
		
		// Requires scrollBg_ from Setup; the view is scrolled to the start point.
		scrollBg_.SetScrollPos( pos);
	}
}
} //end of namespace Pelrania
