// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass): there is no Java VM; it answers the one query the game makes, Settings.Secure's android_id.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		readonly string name_;

		public AndroidJavaObject(string name) { name_ = name; }

		public T GetStatic<T>(string field) { return (T)(object)new AndroidJavaObject(name_ + "." + field); }
		public T Call<T>(string method, params object[] args) { return (T)(object)new AndroidJavaObject(name_ + "." + method + "()"); }

		// The device's id stands for android_id.
		public T CallStatic<T>(string method, params object[] args)
		{
			if (name_ == "android.provider.Settings$Secure" && method == "getString" && args.Length == 2 && "android_id".Equals(args[1]))
				return (T)(object)SystemInfo.deviceUniqueIdentifier;
			throw new NotSupportedException(name_ + "." + method);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
