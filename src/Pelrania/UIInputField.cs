/*
 * Builds a Unity UI text entry by instantiating EventSystem and Canvas prefabs from Resources,
 * finding the InputField and its Text child under the canvas, and focusing the field. done turns
 * false once the canvas is set up and becomes true again when the field's end-edit event fires.
 * text and wasCanceled read straight from the field, and Terminate destroys both instantiated
 * objects.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace Pelrania
{
	public class UIInputField
	{
		GameObject canvas_ = null;
		GameObject eventSystem_ = null;
		InputField inputField_;
		Text dispText_;
		/// <summary>
		/// Starts true and stays true if either prefab fails to load, so callers polling done do
		/// not wait on a field that was never created.
		/// </summary>
		private bool done_ = true;

		public UIInputField()
		{
			// イベントシステム生成
			if (!eventSystem_)
			{
				UnityEngine.Object prefab = Resources.Load("common/EventSystem");
				if (prefab == null) { Debug.Log("<color=red>InputField: No Prefab common/Canvas</color>"); return; }
				eventSystem_ = UnityEngine.Object.Instantiate(prefab) as GameObject;
			}

			// キャンバス生成
			if (!canvas_)
			{
				UnityEngine.Object prefab = Resources.Load("common/Canvas");
				if (prefab == null) { Debug.Log("<color=red>InputField: No Prefab common/Canvas</color>"); return; }
				canvas_ = UnityEngine.Object.Instantiate(prefab) as GameObject;
			}

			// background更新にまわす.
			if(eventSystem_)eventSystem_.SetActive( true );

			if(canvas_)
			{
				canvas_.SetActive(true);

				inputField_ = canvas_.transform.Find("InputField").GetComponent<InputField>();
				inputField_.text = string.Empty;
				done_ = false;

				inputField_.onEndEdit.AddListener(delegate (string value) {
					done_ = true;
				});
				inputField_.ActivateInputField();

				dispText_ = canvas_.transform.Find("InputField/Text").GetComponent<Text>();
			}

			// Layer 10 falls into SetLayer's default branch, so the canvas uses the main camera.
			SetLayer( 10 );
		}

		public void Terminate()
		{
			if (canvas_)
			{
				GameObject.Destroy(canvas_);
				canvas_ = null;
			}
			if (eventSystem_)
			{
				GameObject.Destroy( eventSystem_ );
				eventSystem_ = null;
			}
		}

		public void SetLayer( int layer = 0 )
		{
			if (!canvas_ || !inputField_)
			{
				return;
			}
			solritor.Util.SetLayer(canvas_, layer);											// 指定のレイヤーに変更
			Canvas canvasAttach = canvas_.GetComponent<Canvas>();
			if (canvasAttach)
			{
				// Only layer 8 assigns the world camera; every other layer, including the default
				// 0, assigns the main camera.
				switch (layer)
				{
					case 8:
						canvasAttach.worldCamera = GameConst.worldCamera;				// ワールドカメラを使用する.
						break;
					default:
						canvasAttach.worldCamera = GameConst.mainCamera;				// ワールドカメラを解除する.
						break;
				}
			}
		}
		public string text
		{
		    get
		    {
		    	// Returns the entered string from inputField_.text, not the displayed Text component's string.
		    	return inputField_.text;
		    }
			set
			{
				inputField_.text = value;
			}
		}

		public bool done
		{
			get
			{
				return done_;
			}
		}

		public bool wasCanceled
		{
			get
			{
				return inputField_.wasCanceled;
			}
		}

		public void MoveTextEnd( bool shift = true )
		{
			inputField_.MoveTextEnd( shift );
		}
	}
}
