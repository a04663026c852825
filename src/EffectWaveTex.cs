/*
 * Sways the renderer material's main texture by setting its offset to a sine of a per-axis angle
 * advanced by angular velocity each frame. Start sets repeat wrapping so shifted texels tile.
 */
using UnityEngine;

public class EffectWaveTex : MonoBehaviour
{
	[SerializeField]
	private Vector2		amplitude_			= Vector2.zero;

	[SerializeField]
	private Vector2		angularVelocity_	= Vector2.zero;

	[SerializeField]
	private Vector2		angle_				= Vector2.zero;

	[SerializeField]
	private Vector2		offset_				= Vector2.zero;

	void Start()
	{
		renderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;
	}

	void Update()
	{
		angle_ += angularVelocity_ * Time.deltaTime;

		// An axis with zero angular velocity keeps its serialized offset. Wrapping the angle to
		// 0..2π stops it growing without bound.
		if ( angularVelocity_.x != 0.0f )
		{
			angle_.x = Mathf.Repeat( angle_.x, Mathf.PI * 2 );
			offset_.x = amplitude_.x * Mathf.Sin( angle_.x );
		}
		if ( angularVelocity_.y != 0.0f )
		{
			angle_.y = Mathf.Repeat( angle_.y, Mathf.PI * 2 );
			offset_.y = amplitude_.y * Mathf.Sin( angle_.y );
		}

		renderer.material.SetTextureOffset("_MainTex", offset_ );
	}
}
