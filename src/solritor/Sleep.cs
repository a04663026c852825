/*
 * Keeps the device screen awake while callers hold a reference count, using a single instance
 * registered in Awake. Disable increments the count and Enable decrements it, each optionally
 * widening its own delay. Update sets Screen.sleepTimeout to NeverSleep once the count is positive
 * and the disable delay has run out. It restores the system setting once the count is zero and the
 * enable delay has run out. Calls made while no instance exists are ignored.
 */
using UnityEngine;

namespace solritor
{
	public class Sleep : MonoBehaviour
	{
		const float MAX_DISABLE_TIMER = 600.0f;			//!< いらないかもだけど, 念のため.
		//-----------------------------------------------
	    static Sleep inst_ = null;
		[SerializeField]
		bool disable_ = false;
		[SerializeField]
		float disableTimer_ = 0.0f;
		[SerializeField]
		int disableCount_ = 0;
		[SerializeField]
		float disableDelaySec_ = 0.0f;
		[SerializeField]
		float enableDelaySec_ = 0.0f;
		//-----------------------------------------------

		/// <summary>
		///		スリープ解除.
		/// </summary>
		/// <param name="delaySec">遅延時間</param>
		public static void Enable( float delaySec = 0.0f  )
		{
			if (!inst_)
			{
				return;
			}
			--(inst_.disableCount_);
			// Clamped at zero so surplus Enable calls cannot cancel out later Disable calls.
			if (inst_.disableCount_ < 0) { inst_.disableCount_ = 0; }

			if (inst_.enableDelaySec_ < delaySec)							//!< 長い方優先.
			{
				inst_.enableDelaySec_ = delaySec;
			}
		}

		/// <summary>
		///		スリープ抑止.
		///		制限時間使わず, こまめに Enable しないかすると, スリープしなくなるので注意.
		/// </summary>
		/// <param name="delaySec">遅延時間</param>
		public static void Disable( float delaySec = 0.0f )
		{
			if (!inst_)
			{
				return;
			}
			++(inst_.disableCount_);

			if (inst_.disableDelaySec_ < delaySec)							//!< 長い方優先.
			{
				inst_.disableDelaySec_ = delaySec;
			}
		}
		//-----------------------------------------------

		// Use this for initialization
		void Awake()
		{
			if (!inst_)
			{
				inst_ = this;
			}
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
			float deltaTime = Time.deltaTime;
			enableDelaySec_ -= deltaTime;
			disableDelaySec_ -= deltaTime;

			/**
			 *		画面スリープ抑止の切り替え.
			 */
			if (disable_)
			{
				if (disableCount_ <= 0 && enableDelaySec_ <= 0.0f)
				{
					Screen.sleepTimeout = SleepTimeout.SystemSetting;

					disable_ = false;
				}
				disableTimer_ += deltaTime;
				// After 600 seconds of continuous suppression the system timeout is restored every
				// frame, though disable_ stays true until the count drops.
				if (disableTimer_ > MAX_DISABLE_TIMER)
				{
					Screen.sleepTimeout = SleepTimeout.SystemSetting;
				}
			}
			else
			{
				if (disableCount_ > 0 && disableDelaySec_ <= 0.0f)
				{
					Screen.sleepTimeout = SleepTimeout.NeverSleep;
					disable_ = true;
				}
				disableTimer_ = 0.0f;
			}
		}

		void OnDestroy()
		{
			if(inst_==this) inst_ = null;
		}
	}										// end of Sleep class
}											// end of solritor namespace
