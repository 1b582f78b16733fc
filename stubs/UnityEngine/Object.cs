// Stand-in for UnityEngine: Object with Unity's null semantics, Instantiate (deep clone), Destroy and Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		internal bool destroyed;
		string ownName;
		readonly int id = ++lastId;

		public int GetInstanceID() => id;

		public virtual string name { get => ownName; set => ownName = value; }

		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && IsNull(this);
		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
		public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().Name})";

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

		public static void Destroy(Object obj, float t = 0f)
		{
			if (!IsNull(obj)) Engine.destroyQueue.Add((obj, Time.timeAsDouble + t));
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.dontDestroy = true;
		}

		public static T FindObjectOfType<T>() => FindObjectsOfType(typeof(T)).OfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() => FindObjectsOfType(typeof(T)).OfType<T>().ToArray();

		public static Object[] FindObjectsOfType(Type type)
		{
			if (type == typeof(GameObject)) return Engine.objects.Where(o => !o.destroyed && o.activeInHierarchy).ToArray();
			// Only components are searched, so a type that is neither GameObject nor a component
			// gives an empty array here, while Unity also returns other loaded objects of that
			// type, such as materials.
			return Engine.components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy).ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object
			=> (T)Clone(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
			=> (T)Clone(original, parent, false, position, rotation);

		static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var copy = (Object)New(original.GetType());
				CopyFields(original, copy, map, 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Engine.suspend++;
			GameObject root;
			try
			{
				root = CloneHierarchy(srcGo, map);
				foreach (var pair in map.ToArray())
					if (pair.Key is Component c && !(c is Transform))
					{
						CopyFields(c, pair.Value, map, 0);
						FillSerialized(pair.Value, 0);
					}
				root.name = srcGo.name + "(Clone)";
				var t = root.transform;
				Vector3 pos = srcGo.transform.position, scale = srcGo.transform.localScale;
				var rot = srcGo.transform.rotation;
				if (parent != null && position == null && !worldStays) { pos = srcGo.transform.localPosition; rot = srcGo.transform.localRotation; }
				t.SetParent(parent, false);
				if (position != null || parent == null || worldStays) { t.position = position ?? pos; t.rotation = rotation ?? rot; }
				else { t.localPosition = pos; t.localRotation = rot; }
				t.localScale = scale;
			}
			finally { Engine.suspend--; }
			Engine.Refresh(root);
			return (Object)map[original];
		}

		static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			go.activeSelf = src.activeSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (var c in src.components)
				if (!(c is Transform)) map[c] = go.Attach((Component)New(c.GetType()));
			foreach (Transform child in src.transform)
				CloneHierarchy(child.gameObject, map).transform.SetParent(go.transform, false);
			return go;
		}

		static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
			? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

		// Copies the field values that Unity would serialize: for the game's types the public and
		// [SerializeField] fields, for stand-in types every field but delegates and [NonSerialized].
		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
			for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					var stub = t.Assembly == typeof(Object).Assembly;
					if (!stub && (f.IsInitOnly || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					if (TryCopy(f.GetValue(src), stub, map, depth, out var v)) f.SetValue(dst, v);
				}
		}

		static bool TryCopy(object v, bool stub, Dictionary<object, object> map, int depth, out object copy)
		{
			copy = v;
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return true;
			if (v is Object o) { copy = map.TryGetValue(o, out var c) ? c : o; return true; }
			if (v is Delegate d) { copy = d.Target != null && map.TryGetValue(d.Target, out var c) ? Delegate.CreateDelegate(d.GetType(), c, d.Method) : d; return true; }
			if (depth > 10) return false;
			var type = v.GetType();
			if (v is Array a)
			{
				var r = Array.CreateInstance(type.GetElementType(), a.Length);
				for (var i = 0; i < a.Length; i++) if (TryCopy(a.GetValue(i), stub, map, depth + 1, out var e)) r.SetValue(e, i);
				copy = r;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var r = (IList)Activator.CreateInstance(type);
				foreach (var e in (IList)v) r.Add(TryCopy(e, stub, map, depth + 1, out var x) ? x : null);
				copy = r;
				return true;
			}
			if (v is IDictionary dict)
			{
				if (!stub) return false;
				var r = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry e in dict) r[e.Key] = TryCopy(e.Value, stub, map, depth + 1, out var x) ? x : null;
				copy = r;
				return true;
			}
			if (type.IsValueType) return stub || type.IsDefined(typeof(SerializableAttribute), false);
			if (!SerializableClass(type)) return stub;
			copy = New(type);
			CopyFields(v, copy, map, depth + 1);
			return true;
		}
	
		static bool SerializableClass(Type t) => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly
			&& !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t);

		// Like Unity's serializer, leaves no serialized string, array, List or [Serializable] class of the game's types null.
		internal static void FillSerialized(object o, int depth)
		{
			for (var t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					var ft = f.FieldType;
					var v = f.GetValue(o);
					if (v == null)
					{
						if (ft == typeof(string)) f.SetValue(o, "");
						else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
						else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
						else if (depth < 7 && SerializableClass(ft)) f.SetValue(o, v = New(ft));
					}
					if (v != null && depth < 7 && SerializableClass(v.GetType())) FillSerialized(v, depth + 1);
				}
		}
	}
}
