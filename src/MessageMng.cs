/*
 * Pools a fixed set of 1280 Message objects behind a singleton, all parented under one GameObject
 * made in Init. Create builds the instance and runs Init; Destroy runs Term and clears it, so
 * GetInstance returns null before Create and after Destroy. CreateMessage hands out the lowest
 * free slot by setting its bit in usingFlags_, and DestroyMessage stops the message, moves it back
 * under the root and clears that bit. Update and the index-based setters forward straight to slots
 * without checking usingFlags_.
 */
using UnityEngine;
using solritor;
using Debug = solritor.Debug;

public class MessageMng {
	//-----------------------------------------------------------------------
	public const int MESSAGE_MAX = 1280;
	/// <summary>
	/// Set only by Create and cleared by Destroy; a second Create logs an error and returns this
	/// instance.
	/// </summary>
	private static MessageMng instance_;
	private DispObject dispObj_;
	private Message[] messageList_;
	/// <summary>
	/// Bitmap of allocated slots: slot i is bit i%32 of word i/32.
	/// </summary>
	private uint[] usingFlags_;
	//-----------------------------------------------------------------------
	public static MessageMng Create() {
		if( instance_!=null ) {
			Debug.Error("シングルトンオブジェクトMessageMngを多重生成");
			return instance_;
		}
		instance_ = new MessageMng();
		instance_.Init();
		return instance_;
	}
	public static void Destroy() {
		if( instance_==null ) {
			return;
		}
		instance_.Term();
		instance_ = null;
	}
	public static MessageMng GetInstance() {
		return instance_;
	}
	//-----------------------------------------------------------------------
	public MessageMng() {
	}
	//-----------------------------------------------------------------------
	void Init() {
		dispObj_ = new DispObject();
		GameObject gameObj = new GameObject( "MessageMng_" );
		dispObj_.SetGameObject( gameObj );
		dispObj_.SetTransform( gameObj.transform );

		messageList_ = new Message[ MESSAGE_MAX ];
		Debug.Assert( messageList_ != null );
		for( int i=0; i<MESSAGE_MAX; ++i ) {
			// Slot 0 uses the default constructor and every later slot is built from slot 0, so
			// slot 0 must be created first.
			if( i==0 ) {
				messageList_[i] = new Message();
			} else {
				messageList_[i] = new Message(messageList_[0]);
			}
			Debug.Assert( messageList_[i] != null );
			messageList_[i].SetParentGameObject( gameObj );
		}
		// 40 words of 32 bits give exactly 1280 flags, matching MESSAGE_MAX; changing MESSAGE_MAX
		// needs this count changed too.
		int nn = 40;
		usingFlags_ = new uint[nn];
		Debug.Assert( usingFlags_ != null );
		for( int i=0; i<nn; ++i ) {
			usingFlags_[i] = 0;
		}
	}
	void Term() {
		if( usingFlags_ != null ) {
			usingFlags_ = null;
		}
		if( messageList_ != null ) {
			for( int i=0; i<MESSAGE_MAX; ++i ) {
				if( messageList_[i] != null ) {
					// Each message is moved back under the root before PreDestroy, in case a
					// caller reparented it while in use.
					if( dispObj_ != null && dispObj_.GetGameObject() != null ) {
						messageList_[i].SetParentGameObject( dispObj_.GetGameObject() );
					}
					messageList_[i].PreDestroy();
					messageList_[i] = null;
				}
			}
			messageList_ = null;
		}
		if( dispObj_ != null ) {
			GameObject gameObj = dispObj_.GetGameObject();
			if( gameObj != null ) {
				GameObject.Destroy( gameObj );
				dispObj_.SetGameObject( null );
				dispObj_.SetTransform( null );
			}
			dispObj_ = null;
		}
	}
	//-----------------------------------------------------------------------
	public void Update() {
		// Every slot is updated, allocated or not; this needs Init to have run, since messageList_
		// is null after Term.
		for( int i=0; i<MESSAGE_MAX; ++i ) {
			if( messageList_[i] != null ) {
				messageList_[i].Update();
			}
		}
	}
	/// <summary>
	/// Stops and resets every slot but leaves usingFlags_ untouched, so handed-out messages stay
	/// allocated.
	/// </summary>
	public void Reset() {
		StopMessageAll();
		for( int i=0; i<MESSAGE_MAX; ++i ) {
			if( messageList_[i] != null ) {
				messageList_[i].Reset();
			}
		}
	}
	//-----------------------------------------------------------------------
	public Message CreateMessage() {
		// Takes the lowest free slot: if slots 0 to 36 are taken, slot 37 sets bit 5 of word 1.
		// Returns null with a warning when all 1280 are in use.
		for( int i=0; i<MESSAGE_MAX; ++i ) {
			if( (usingFlags_[i/32]&(1<<(i%32)))==0 ) {
				usingFlags_[i/32] |= (uint)1<<(i%32);
				messageList_[i].Reset();
				return messageList_[i];
			}
		}
		Debug.Warning("MessageMng: usable message not found");
		return null;
	}
	public void DestroyMessage( Message msg ) {
		Debug.Assert( msg != null );
		// Matches by reference; a message not from this pool matches nothing, so no flag changes.
		for( int i=0; i<MESSAGE_MAX; ++i ) {
			if( msg!=null && messageList_[i]==msg ) {
				messageList_[i].StopMessage();
				// Reparents to the root in case the caller moved it under another object while
				// allocated.
				if( dispObj_ != null && dispObj_.GetGameObject() != null ) {
					messageList_[i].SetParentGameObject( dispObj_.GetGameObject() );
				}
				usingFlags_[i/32] &= ~((uint)1<<(i%32));
				return;
			}
		}
	}
	//内部でのメッセージ使用数を返す
	public int GetUsingMessageNum() {
		// Scans all 1280 bits on every call.
		int rNum = 0;
		for( int i=0; i<MESSAGE_MAX; ++i ) {
			if( (usingFlags_[i/32]&(1<<(i%32)))!=0 ) {
				++rNum;
			}
		}
		return rNum;
	}

	//-----------------------------------------------------------------------
	//indexによる動作
	public void StartMessage( int index,string inputStr, Vector3 pos, Vector2 scale, bool isBaseDisp ) {
		// Acts on any slot in range whether or not CreateMessage handed it out; out-of-range
		// indices are ignored silently.
		if( index<0 || index>=MESSAGE_MAX ) return;
		if( messageList_[index] != null ) {
			messageList_[index].StartMessage( inputStr, pos, scale, isBaseDisp );
		}
	}
	public void StopMessage( int index ) {
		if( index<0 || index>=MESSAGE_MAX ) return;
		if( messageList_[index] != null ) {
			messageList_[index].StopMessage();
		}
	}
	public void StopMessageAll() {
		for( int i=0; i<MESSAGE_MAX; ++i ) {
			StopMessage(i);
		}
	}

	public void SetPos( int index, Vector3 pos ) {
		if( index<0 || index>=MESSAGE_MAX ) return;
		if( messageList_[index] != null ) {
			messageList_[index].SetPos( pos );
		}
	}
	public void SetScale( int index, Vector2 scale ) {
		if( index<0 || index>=MESSAGE_MAX ) return;
		if( messageList_[index] != null ) {
			messageList_[index].SetScale( scale );
		}
	}
	public void SetPitch( int index, Vector2 pitch ) {
		if( index<0 || index>=MESSAGE_MAX ) return;
		if( messageList_[index] != null ) {
			messageList_[index].SetPitch( pitch );
		}
	}
	public void SetColor( int index, Color color ) {
		if( index<0 || index>=MESSAGE_MAX ) return;
		if( messageList_[index] != null ) {
			messageList_[index].SetColor( color );
		}
	}
	public void SetEdgeColor( int index, Color edgeColor ) {
		if( index<0 || index>=MESSAGE_MAX ) return;
		if( messageList_[index] != null ) {
			messageList_[index].SetEdgeColor( edgeColor );
		}
	}
	public void SetVertexColor( int index, Color vtxColor ) {
		if( index<0 || index>=MESSAGE_MAX ) return;
		if( messageList_[index] != null ) {
			messageList_[index].SetVertexColor( vtxColor );
		}
	}
	public void SetEdge( int index, bool isEdge ) {
		if( index<0 || index>=MESSAGE_MAX ) return;
		if( messageList_[index] != null ) {
			messageList_[index].SetEdge( isEdge );
		}
	}
	public void SetAlign( int index, Message.AlignH alignH, Message.AlignV alignV ) {
		if( index<0 || index>=MESSAGE_MAX ) return;
		if( messageList_[index] != null ) {
			messageList_[index].SetAlign( alignH, alignV );
		}
	}
	public void SetBasePosZ( int index, float posZ ) {
		if( index<0 || index>=MESSAGE_MAX ) return;
		if( messageList_[index] != null ) {
			messageList_[index].SetBasePosZ( posZ );
		}
	}
}
