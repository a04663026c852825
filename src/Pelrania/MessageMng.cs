/*
 * Owns one shared list of text Message objects and drives them by list index. Create builds the
 * single instance, and Init makes the base Message and the empty list. CreateMessage adds a
 * Message built from that base, and its position in the list is the index that StartMessage,
 * StopMessage and the setters take. Update and Reset are passed on to every non-null entry.
 * Destroy runs Term, which calls PreDestroy on each non-null entry and drops the list, then clears
 * the instance so GetInstance returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using solritor;

namespace Pelrania
{
	public class MessageMng
	{
		private static MessageMng instance_;
		// メッセージの基礎クラス
		private Message baseMessage_;
		// 使用メッセージリスト
		private List<Message> messages_;

		/// <summary>
		/// Init does not run here, so messages_ stays null on an instance made this way. Create is
		/// the path that calls Init, and every instance method below reads messages_.
		/// </summary>
		public MessageMng (){}
		public static MessageMng Create()
		{
			// A second Create logs an error and hands back the existing instance without running
			// Init again, so the messages it already holds survive.
			if(instance_ != null){
				solritor.Debug.Error("シングルトンオブジェクトMessageMngを多重生成");
				return instance_;
			}
			
			instance_ = new MessageMng();
			instance_.Init();

			return instance_;
		}

		public static void Destroy()
		{
			if( instance_ == null ){
				return;
			}
			
			instance_.Term();
			instance_ = null;
		}
		public static MessageMng GetInstance()
		{
			return instance_;
		}

		// 初期化
		private void Init()
		{
			// メッセージの基礎クラス生成
			baseMessage_ = new Message();

			// 使用メッセージリスト生成
			messages_ = new List<Message>();
			solritor.Debug.Assert(!Object.Equals(messages_,null));
		}

		//終了
		private void Term()
		{
			if(!Object.Equals(messages_, null))
			{
				// Entries are taken from the front until none remain, and each non-null one gets
				// PreDestroy before it is removed.
				while( messages_.Count > 0) 
				{
					if( messages_[0] != null )
					{
						messages_[0].PreDestroy();
						messages_[0] = null;
					}

					messages_.RemoveAt(0);
				}
				solritor.Debug.Assert(messages_.Count <= 0);
				messages_ = null;
			}
		}

		// 毎フレーム行う処理
		public void Update()
		{
			for(int i=0, cnt=messages_.Count; i<cnt; ++i) 
			{
				if(messages_[i] == null) {
					continue;
				}
				messages_[i].Update();
			}
		}

		// 情報リセット
		public void Reset() {
			//メッセージ再生停止をかける
			StopMessageAll();

			for (int i = 0, cnt = messages_.Count; i < cnt; ++i) {
				if (messages_[i] == null) {
					continue;
				}
				messages_[i].Reset();
			}
		}

		public Message CreateMessage()
		{
			// The new message's index is the list count before the add: with two messages already
			// held, it becomes index 2.
			Message msg = new Message(baseMessage_);
			solritor.Debug.Assert(msg != null);
			if(msg != null)
			{
				messages_.Add(msg);
			}

			return msg;
		}
		
		public void DestroyMessage(Message msg)
		{
			if(msg == null) {
				return;
			}

			// Removal is by reference and shifts later entries down by one, so indices held for
			// them change: destroying index 1 of three moves the former index 2 to 1. PreDestroy
			// still runs when msg was not in the list.
			messages_.Remove(msg);
			msg.PreDestroy();
		}

		public int GetUsingMessageNum()
		{
			return messages_.Count;
		}

		public void StartMessage(int index, string inputStr,
		                         Vector3 pos, Vector2 scale, bool isBaseDisp)
		{
			// An index outside 0 to Count-1, or a null slot, is ignored without any message; the
			// same guard opens each per-index method below.
			if( index < 0 || index >= messages_.Count ){
				return;
			}
			if( messages_[index] != null ){
				messages_[index].StartMessage(inputStr, pos, scale, isBaseDisp);
			}
		}

		public void StopMessage(int index)
		{
			if( index < 0 || index >= messages_.Count ){
				return;
			}
			
			if( messages_[index] != null ){
				messages_[index].StopMessage();
			}
		}
		
		public void StopMessageAll()
		{
			for(int i=0, cnt=messages_.Count; i<cnt; ++i) 
			{
				StopMessage(i);
			}
		}

		public void SetPos(int index, Vector3 pos)
		{
			if( index < 0 || index >= messages_.Count ){
				return;
			}
			
			if( messages_[index] != null ){
				messages_[index].SetPos(pos);
			}
		}
		public void SetScale(int index, Vector2 scale)
		{
			if( index < 0 || index >= messages_.Count ){
				return;
			}
			
			if( messages_[index] != null ){
				messages_[index].SetScale(scale);
			}
		}
		public void SetPitch(int index, Vector2 pitch)
		{
			if( index < 0 || index >= messages_.Count ){
				return;
			}
			
			if( messages_[index] != null ){
				messages_[index].SetPitch(pitch);
			}
		}
		public void SetColor(int index, Color color)
		{
			if( index < 0 || index >= messages_.Count ){
				return;
			}
			
			if( messages_[index] != null ){
				messages_[index].SetColor(color);
			}
		}
		public void SetEdgeColor(int index, Color edgeColor)
		{
			if( index < 0 || index >= messages_.Count ){
				return;
			}
			
			if( messages_[index] != null ){
				messages_[index].SetEdgeColor(edgeColor);
			}
		}
		public void SetVertexColor(int index, Color vtxColor)
		{
			if( index < 0 || index >= messages_.Count ){
				return;
			}
			
			if( messages_[index] != null ){
				messages_[index].SetVertexColor(vtxColor);
			}
		}
		public void SetEdge(int index, bool isEdge)
		{
			if( index < 0 || index >= messages_.Count ){
				return;
			}
			
			if( messages_[index] != null ){
				messages_[index].SetEdge(isEdge);
			}
		}
		public void SetAlign(int index, Message.AlignH alignH, Message.AlignV alignV)
		{
			if( index < 0 || index >= messages_.Count ){
				return;
			}
			
			if( messages_[index] != null ){
				messages_[index].SetAlign(alignH, alignV);
			}
		}
		public void SetBasePosZ(int index, float posZ)
		{
			if( index < 0 || index >= messages_.Count ){
				return;
			}
			
			if( messages_[index] != null ){
				messages_[index].SetBasePosZ(posZ);
			}
		}
    }
}
