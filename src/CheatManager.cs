using System.Collections.Generic;
using UnityEngine;

public class CheatManager : MonoBehaviour
{
	public class Cheat
	{
		public string description;
		/// <summary>ROM address in hex, and its value: at least four hex digits.</summary>
		public Dictionary<string, string> code = new Dictionary<string, string>();
	}
}
