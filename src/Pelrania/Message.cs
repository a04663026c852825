using solritor;
using UnityEngine;

namespace Pelrania
{
/// <summary>
/// A text object drawn by its own solritor.Font. StartMessage lays the string out around the
/// position by the alignment; the font can also be drawn on directly (GetFont).
/// </summary>
public class Message
{
	public enum AlignH { Left, Center, Right }
	public enum AlignV { Top, Center, Bottom }

	// Font resources under a Resources folder: the cell table (.bytes), the atlas and the edge atlas.
	private const string FONT_CELL_PATH     = "font/font_cell";
	private const string FONT_TEX_PATH      = "font/font";
	private const string FONT_EDGE_TEX_PATH = "font/font_edge";

	private solritor.Font font_;
	private string  msgStr_ = string.Empty;
	private Vector3 pos_;
	private float   basePosZ_;
	private AlignH  alignH_;
	private AlignV  alignV_;

	public Message()
	{
		font_ = new solritor.Font();
		font_.Load(FONT_CELL_PATH, FONT_TEX_PATH, FONT_EDGE_TEX_PATH);
		Reset();
	}

	/// <summary>Shares the cell data and atlases already loaded by share.</summary>
	public Message(Message share)
	{
		font_ = new solritor.Font();
		font_.LoadShare(FONT_CELL_PATH, FONT_TEX_PATH, FONT_EDGE_TEX_PATH, share.font_);
		Reset();
	}

	public void PreDestroy()
	{
		if (font_ != null)
		{
			font_.PreDestroy();
			font_ = null;
		}
	}

	public void Update()
	{
		font_.Update();
	}

	/// <summary>Stops the text and returns every setting to its default.</summary>
	public void Reset()
	{
		StopMessage();
		pos_      = Vector3.zero;
		basePosZ_ = 0.0f;
		alignH_   = AlignH.Center;
		alignV_   = AlignV.Center;
		font_.SetPos(pos_);
		font_.SetScale(Vector3.one);
		font_.SetPitch(Vector2.zero);
		font_.SetColor(Color.white);
		font_.SetEdgeColor(Color.black);
		font_.SetVertexColor(Color.white);
		font_.SetEdge(false);
		font_.SetDisp(false);
	}

	public void StartMessage(string inputStr, Vector3 pos, Vector2 scale, bool isBaseDisp)
	{
		msgStr_ = inputStr ?? string.Empty;
		SetPos(pos);
		SetScale(scale);
		font_.SetDisp(isBaseDisp);
		Draw();
	}

	public void StopMessage()
	{
		msgStr_ = string.Empty;
		font_.ClearDraw();
	}

	// Lays the string out so that the position is at the aligned point of its drawn size.
	private void Draw()
	{
		font_.ClearDraw();
		if (msgStr_.Length == 0) return;
		Vector2 size = font_.GetStringDrawSize(msgStr_);
		Vector2 drawPos = new Vector2(-size.x * (int)alignH_ * 0.5f, -size.y * (int)alignV_ * 0.5f);
		font_.DrawString(msgStr_, drawPos);
	}

	public void SetPos(Vector3 pos)
	{
		pos_ = pos;
		font_.SetPos(new Vector3(pos.x, pos.y, pos.z + basePosZ_));
	}

	public void SetBasePosZ(float posZ)
	{
		basePosZ_ = posZ;
		SetPos(pos_);
	}

	public void SetScale(Vector2 scale)    { font_.SetScale(new Vector3(scale.x, scale.y, 1.0f)); }
	public void SetColor(Color color)      { font_.SetColor(color); }
	public void SetEdgeColor(Color color)  { font_.SetEdgeColor(color); }
	public void SetVertexColor(Color color) { font_.SetVertexColor(color); }
	public void SetEdge(bool isEdge)       { font_.SetEdge(isEdge); }

	public void SetPitch(Vector2 pitch)
	{
		font_.SetPitch(pitch);
		if (msgStr_.Length > 0) Draw();
	}

	public void SetAlign(AlignH alignH, AlignV alignV)
	{
		bool isChanged = alignH != alignH_ || alignV != alignV_;
		alignH_ = alignH;
		alignV_ = alignV;
		if (isChanged && msgStr_.Length > 0) Draw();
	}

	public void SetParentGameObject(GameObject parentObj) { font_.SetParentGameObject(parentObj); }
	public solritor.Font GetFont()   { return font_; }
	public string GetMessageString() { return msgStr_; }
}
}
