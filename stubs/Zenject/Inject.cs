// Stand-in for Zenject: the [Inject] attribute and the one piece of its scene context the game
// needs: before Awake, each [Inject] field of the scene's components gets the live component of
// its type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
	[AttributeUsage(AttributeTargets.Field)]
	public class InjectAttribute : Attribute { }

	public static class SceneContext
	{
		public static void Inject(IEnumerable<GameObject> objects)
		{
			foreach (var c in objects.ToList().SelectMany(o => o.GetComponents<MonoBehaviour>()))
				for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.IsDefined(typeof(InjectAttribute)) && f.GetValue(c) == null)
							f.SetValue(c, Host.Live<Component>().FirstOrDefault(f.FieldType.IsInstanceOfType));
		}
	}
}
