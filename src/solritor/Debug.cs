/*
 * Wraps Unity logging with assert helpers that act only in development builds. A failed assert
 * logs an optional message and throws a plain Exception, and Print, Warning and Error log only in
 * those builds. In a release build they all return without logging or throwing.
 */
using UnityEngine;
using System;

namespace solritor
{
	public class Debug
	{
		public Debug()
		{
		}

		public static void Assert(bool expression)
		{
			if (IsAssertEnable())
			{
				if (!expression)
				{
					throw new Exception();
				}
			}
		}

		public static void Assert(int expression)
		{
			// Any non-zero integer counts as true.
			Debug.Assert((expression != 0));
		}

		public static void AssertMsg(bool expression, object message)
		{
			if (IsAssertEnable())
			{
				if (!expression)
				{
					if (IsPrintEnable())
					{
						// A null message is logged as the text Null instead of calling ToString on
						// it.
						string str = (message == null) ? "Null" : message.ToString().Substring(0, System.Math.Min(message.ToString().Length, int.MaxValue - 1));
						UnityEngine.Debug.LogError(str);
					}
					throw new Exception();
				}
			}
		}

		public static void Assert(int expression, object message)
		{
			string str = (message == null) ? "Null" : message.ToString().Substring(0, System.Math.Min(message.ToString().Length, int.MaxValue - 1));
			Debug.AssertMsg((expression != 0), str);
		}

		public static void Print(object message)
		{
			if (IsPrintEnable())
			{
				string str = (message == null) ? "Null" : message.ToString().Substring(0, System.Math.Min(message.ToString().Length, int.MaxValue - 1));
				UnityEngine.Debug.Log(str);
			}
		}

		public static void Warning(object message)
		{
			if (IsPrintEnable())
			{
				string str = (message == null) ? "Null" : message.ToString().Substring(0, System.Math.Min(message.ToString().Length, int.MaxValue - 1));
				UnityEngine.Debug.LogWarning(str);
			}
		}

		public static void Error(object message)
		{
			if (IsPrintEnable())
			{
				string str = (message == null) ? "Null" : message.ToString().Substring(0, System.Math.Min(message.ToString().Length, int.MaxValue - 1));
				UnityEngine.Debug.LogError(str);
			}

			// Error always ends in a failed assert, so in a development build it throws after
			// logging.
			Assert(false);
		}

		private static bool IsAssertEnable()
		{
			return UnityEngine.Debug.isDebugBuild;
		}

		private static bool IsPrintEnable()
		{
			return UnityEngine.Debug.isDebugBuild;
		}
	}
}
