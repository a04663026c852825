/*
 * Base for master data records stored as ScriptableObject assets, each identified by a serialized
 * string ID that lookups key on.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// マスターデータの基底 (ID で引く)
	/// </summary>
	public class GameData : ScriptableObject
	{
		[SerializeField] private string _ID;

		public string ID {
			get { return _ID; }
			set { _ID = value; }
		}

		protected virtual void OnEnable()
		{
		}
	}
}
