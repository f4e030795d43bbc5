// Stand-in for Unity's engine: Instantiate. The copy has the original's hierarchy and its components'
// fields; references to objects inside the original point to their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

// The engine's serialization rules are the runtime's field and type flags ([NonSerialized], [Serializable]).
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
		{
			if (!Object.IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if (srcComp != null) srcGo = srcComp.mGameObject;
			if (srcGo == null) return CopyAsset(original);

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyHierarchy(srcGo, map);
			copy.mName = srcGo.name + "(Clone)";
			foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
			{
				Component from = kv.Key as Component;
				if (from != null && !(from is Transform)) CopyFields(from, (Component)kv.Value, from.GetType(), map, 0);
			}

			Transform ct = copy.mTransform;
			Transform st = srcGo.mTransform;
			if (position.HasValue)
			{
				Lifecycle.EnterScene(copy, parent);
				ct.position = position.Value;
				ct.rotation = rotation ?? Quaternion.identity;
			}
			else
			{
				if (parent == null && st.mParent != null)
				{
					ct.localPosition = st.position;
					ct.localRotation = st.rotation;
					ct.localScale = st.lossyScale;
				}
				Lifecycle.EnterScene(copy, parent);
			}
			return srcComp != null ? (Object)map[srcComp] : copy;
		}

		static GameObject CopyHierarchy(GameObject src, Dictionary<object, object> map)
		{
			GameObject dst = new GameObject(src.name, true);
			map[src] = dst;
			map[src.mTransform] = dst.mTransform;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.isStatic = src.isStatic;
			dst.mActiveSelf = src.mActiveSelf;
			dst.mBlankDepth = src.mBlankDepth;
			dst.hideFlags = src.hideFlags;
			Transform s = src.mTransform, d = dst.mTransform;
			d.localPosition = s.localPosition;
			d.localRotation = s.localRotation;
			d.localScale = s.localScale;
			foreach (Component c in src.mComponents)
			{
				if (c is Transform || c.mDestroyed) continue;
				Component n = Lifecycle.Create(c.GetType());
				if (n == null) continue;
				n.mGameObject = dst;
				Behaviour sb = c as Behaviour;
				if (sb != null) ((Behaviour)n).mEnabled = sb.mEnabled;
				dst.mComponents.Add(n);
				map[c] = n;
			}
			foreach (Transform child in s.mChildren)
			{
				if (child.mGameObject.mDestroyed) continue;
				GameObject cc = CopyHierarchy(child.mGameObject, map);
				cc.mTransform.mParent = d;
				d.mChildren.Add(cc.mTransform);
			}
			return dst;
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(object);
		}

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
		{
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					// Private fields are copied here even without [SerializeField], whereas
					// Unity's Instantiate carries over only public or [SerializeField] fields.
					if (f.IsLiteral || f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					object v = f.GetValue(from);
					object nv;
					if (Convert(v, f.FieldType, map, depth, out nv)) f.SetValue(to, nv);
				}
			}
		}

		// The copy's value of a field; false where the engine would not carry the field over.
		static bool Convert(object v, Type declared, Dictionary<object, object> map, int depth, out object result)
		{
			result = null;
			if (v == null) { result = null; return !typeof(Delegate).IsAssignableFrom(declared); }
			Type vt = v.GetType();
			if (vt.IsPrimitive || vt.IsEnum || v is string || v is decimal) { result = v; return true; }
			if (v is Object)
			{
				object m;
				result = map.TryGetValue(v, out m) ? m : v;
				return true;
			}
			if (v is Delegate) return false;
			if (depth > 8) return false;
			if (vt.IsValueType)
			{
				object boxed = RuntimeHelpers.GetUninitializedObject(vt);
				CopyFields(v, boxed, vt, map, depth + 1);
				result = boxed;
				return true;
			}
			if (vt.IsArray)
			{
				Array a = (Array)v;
				// A multi-dimensional array gets a shallow copy here, whereas Unity does not
				// serialize such arrays at all.
				if (a.Rank != 1) { result = a.Clone(); return true; }
				Type et = vt.GetElementType();
				Array na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					if (Convert(a.GetValue(i), et, map, depth + 1, out e)) na.SetValue(e, i);
				}
				result = na;
				return true;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = vt.GetGenericArguments()[0];
				IList nl = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)v)
				{
					object e;
					nl.Add(Convert(item, et, map, depth + 1, out e) ? e : item);
				}
				result = nl;
				return true;
			}
			if ((vt.Attributes & System.Reflection.TypeAttributes.Serializable) != 0 && !(v is IEnumerable))
			{
				object m;
				// A [Serializable] object reached twice gets one shared copy here, whereas Unity
				// serializes such objects inline, so each field that refers to it gets its own
				// copy.
				if (map.TryGetValue(v, out m)) { result = m; return true; }
				object copy = RuntimeHelpers.GetUninitializedObject(vt);
				map[v] = copy;
				CopyFields(v, copy, vt, map, depth + 1);
				result = copy;
				return true;
			}
			return false;
		}

		static Object CopyAsset(Object original)
		{
			Object copy;
			try { copy = (Object)Activator.CreateInstance(original.GetType(), true); }
			catch (Exception) { copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType()); }
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(copy, f.GetValue(original));
			copy.mName = original.name + "(Clone)";
			return copy;
		}
	}
}
