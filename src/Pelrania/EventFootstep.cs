/*
 * Sets the avatar's footstep type from two serialized values: one when it enters this 2D trigger,
 * another when it leaves.
 */
using UnityEngine;

namespace Pelrania
{
	public class EventFootstep : MonoBehaviour 
	{
		[SerializeField]
		AvatarController.FootstepType inFootstepType_ = AvatarController.FootstepType.Normal;
		[SerializeField]
		AvatarController.FootstepType outFootstepType_ = AvatarController.FootstepType.Normal;
		
		void Start () {
		
		}
	
		void Update () {
		
		}
		
		void OnTriggerEnter2D(Collider2D c)
		{
			// Only colliders tagged MyAvatar that also carry an AvatarController are affected.
			if(c.tag == "MyAvatar")
			{
				AvatarController ac = c.GetComponent<AvatarController>();
				if(ac)
				{
					ac.ChangeFootstep(inFootstepType_);
				}
			}
		}
		
		void OnTriggerExit2D(Collider2D c)
		{
			if(c.tag == "MyAvatar")
			{
				AvatarController ac = c.GetComponent<AvatarController>();
				if(ac)
				{
					// Leaving applies outFootstepType_ rather than the type in use before entry.
					ac.ChangeFootstep(outFootstepType_);
				}
			}
		}
	}
}
