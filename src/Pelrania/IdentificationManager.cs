using solritor;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 端末を特定するための情報を、システムから取得し、保持するクラス 
	/// </summary>
	public class IdentificationManager {
		/// <summary>
		/// Created eagerly when the class is first touched, so the platform identifier is set up
		/// before any getter runs; the static getters still guard against null and return an empty
		/// string.
		/// </summary>
		private static IdentificationManager instance_ = new IdentificationManager();
		private IdentificationBase identification_ = null;

	private IdentificationManager() {
			// Only the Android implementation is constructed here, so every identifier value comes
			// from IdentificationAndroid. Where the Android Java bridge is missing its setup throws;
			// identification_ is then dropped and the getters return an empty string.
			identification_ = new IdentificationAndroid();

			// 通信対象を特定するための情報を生成・取得する
			try {
				SetupIdentifier();
			}
			catch (System.Exception e) {
				solritor.Debug.Print("IdentificationManager.SetupIdentifier: " + e.Message);
				identification_ = null;
			}
		}	

		/// <summary>
		/// Setups the identifier.
		/// 端末を特定するための情報を生成する 
		/// </summary> 
		private void SetupIdentifier() {
			// 何かの条件で、identification_ が存在しないケース
			if(identification_ == null) {
				return;
			}
			// Must run before the getters below are useful; the debug prints read the values right
			// after setup.
			identification_.SetupIdentifier();

			solritor.Debug.Print("IdentificationManager.SetupIdentifier: identifier=" + identification_.GetIdentifier());
			solritor.Debug.Print("IdentificationManager.SetupIdentifier: secondary identifier=" + identification_.GetSecondaryIdentifier());
		}

		/// <summary>
		/// Gets the identifier.
		/// 端末を特定するために生成されたIDを戻す 
		/// </summary><returns>The identifier.</returns> 
		public static string GetIdentifier() {
			// Each getter returns an empty string rather than throwing when the instance or its
			// implementation is missing, so callers must treat an empty string as "no identifier".
			if (instance_ == null) {
				return string.Empty;
			}
			if (instance_.identification_ == null) {
				return string.Empty;
			}
			return instance_.identification_.GetIdentifier();
		}

		/// <summary>
		/// Gets the secondary identifier.
		/// 端末を特定するために生成されたセカンダリIDを戻す 
		/// </summary><returns>The secondary identifier.</returns> 
		public static string GetSecondaryIdentifier() {
			if (instance_ == null) {
				return string.Empty;
			}
			if (instance_.identification_ == null) {
				return string.Empty;
			}
			return instance_.identification_.GetSecondaryIdentifier();
		}

		/// <summary>
		/// 端末を特定するために生成されたIDを、ヘッダのフォーマットに合わせて戻す
		/// </summary>
		/// <returns>端末ID文字列</returns>
		public static string GetIdentifierWithHeader() 
		{
			if (instance_ == null) {
				return string.Empty;
			}
			if (instance_.identification_ == null) {
				return string.Empty;
			}
			return instance_.identification_.GetIdentifierWithHeader();
		}
		/// <summary>
		/// 端末を特定するために生成されたセカンダリIDを、ヘッダのフォーマットに合わせて戻す
		/// </summary>
		/// <returns>セカンダリ端末ID文字列</returns>
		public static string GetSecondaryIdentifierWithHeader() 
		{
			if (instance_ == null) {
				return string.Empty;
			}
			if (instance_.identification_ == null) {
				return string.Empty;
			}
			return instance_.identification_.GetSecondaryIdentifierWithHeader();
		}
    }
}
