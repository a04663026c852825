/*
 * Forwards a trigger entry to another object through SendMessage. The entering collider must have
 * the configured tag (an empty tag matches any), and no scenario may be running. Once
 * untilEventFlag_ is set, the trigger disables itself on contact; with onceEveryBoot_, it also
 * disables after sending.
 */
using UnityEngine;

namespace Pelrania
{
	public class EventTrigger : MonoBehaviour
	{
		[SerializeField]
		private	GameObject			sendTo_ = null;
		[SerializeField]
		private	string				tag_ = "MyAvatar";
		[SerializeField]
		private	string				untilEventFlag_ = string.Empty;
		[SerializeField]
		private	string				sendMessage_ = string.Empty;
		[SerializeField]
		private	bool				onceEveryBoot_ = true;



		private void OnTriggerEnter2D(Collider2D c)
		{
			if (tag_ != string.Empty && c.tag != tag_) {
				return;
			}

			if (EventManager.IsScenarioRunning()) {
				return;
			}

			if (untilEventFlag_ == string.Empty || ! EventFlag.Get(untilEventFlag_)) {
				if (sendTo_ && sendMessage_ != string.Empty) {
					sendTo_.SendMessage(sendMessage_);

					if (onceEveryBoot_) {
						gameObject.SetActive(false);
					}
				}
			} else {
				gameObject.SetActive(false);
			}
		}
	}
}
