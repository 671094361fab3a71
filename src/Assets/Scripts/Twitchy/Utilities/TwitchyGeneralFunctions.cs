/*
 * Static helpers for copying a transform's pose, reading a 2D bounding rectangle from a collider
 * and converting between strings and enums.
 */
using System;
using UnityEngine;
namespace Twitchy{
	public static class General {		
		/// <summary>
		/// Copies world position and rotation but local scale, so the copy differs from the source
		/// in size when their parents scale differently.
		/// </summary>
		public static void TransformCopy(Transform _from, Transform _to){
			_to.position = _from.position;
			_to.rotation = _from.rotation;
			_to.localScale = _from.localScale;
		}

		/// <summary>
		/// Uses the world-space bounds of a 3D Collider on the object, which must have one or
		/// reading bounds throws; corners run clockwise from bottom-left: (minX,minY), (minX,maxY),
		/// (maxX,maxY), (maxX,minY).
		/// </summary>
		public static Vector2[] Get2DGameObjectBoundingVectors (GameObject _go){
			Vector2[] tmpVectors = new Vector2[4];
			Collider tmpCollider = _go.GetComponent<Collider > ();
			float tmpMinX = tmpCollider.bounds.center.x - tmpCollider.bounds.extents.x;
			float tmpMaxX = tmpCollider.bounds.center.x + tmpCollider.bounds.extents.x;
			float tmpMinY = tmpCollider.bounds.center.y - tmpCollider.bounds.extents.y;
			float tmpMaxY = tmpCollider.bounds.center.y + tmpCollider.bounds.extents.y;
			tmpVectors [0] = new Vector2(tmpMinX, tmpMinY);
			tmpVectors [1] = new Vector2(tmpMinX, tmpMaxY);
			tmpVectors [2] = new Vector2(tmpMaxX, tmpMaxY);
			tmpVectors [3] = new Vector2(tmpMaxX, tmpMinY);	
			return tmpVectors;
		}

		/// <summary>
		/// T must be an enum type; Enum.Parse throws when input is null or is neither a member name
		/// nor a number.
		/// </summary>
		static public T ConvertStringToEnum<T>(string input, bool ignoreCase = true){			
			return (T)System.Enum.Parse(typeof(T), input, ignoreCase);
		}

		static public string ConvertGenericToString<T>(T input){			
			return input.ToString ();
		}
	}
}
