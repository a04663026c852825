using System;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;

namespace solritor
{
	public partial class String
	{
		/// <summary>
		/// Inside solritor, unqualified String names this type, not System.String.
		/// </summary>
		public String ()
		{
		}
	}
	
}
