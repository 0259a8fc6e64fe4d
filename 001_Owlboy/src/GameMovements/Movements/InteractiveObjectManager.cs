using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Owlboy.GameMovements.Movements {

	///<summary>This class can keep track and manage any movements of the interactors in the level.
	/// </summary>
	public class InteractiveObjectManager : Dictionary<Type, List<SpriteAnimator>> {

		///<summary>Returns the first found interactor of type T, if one is found.</summary>
		///<exception cref="Exception">Thrown if the searched interactor object type isn't found.</exception> 
		///<exception cref="ArgumentException">Thrown if the conversion in this dictionary failed.</exception> 
		public T Is<T>() where T : class {
			Type type = typeof(T);
			Type key;
			// Interfaces match any key type that implements them; classes match the type itself or
			// a subclass. Only the first matching key's first entry is returned.
			if (type.IsInterface) {
				key = Enumerable.FirstOrDefault(Keys, candidate => candidate == type || type.IsAssignableFrom(candidate));
			}
			else {
				key = Enumerable.FirstOrDefault(Keys, candidate => candidate == type || candidate.IsSubclassOf(type));
			}
			if (key == null) {
				// Lookups run at runtime, so an interactor missing from the map fails here rather
				// than returning null.
				throw new Exception("Couldn't find the requested movement in the level. Has it been added to the map and the level's interactors?");
			}
			var animator = this[key].First().TryCast<T>();
			if (!animator.HasValue) {
				throw new ArgumentException("Couldn't find the type " + type + " in the interactors list.");
			}

			return animator.Value;
		}

		public Option<T> GetMaybe<T>() where T : class {
			Type type = typeof(T);
			Type key;
			if (type.IsInterface) {
				key = Enumerable.FirstOrDefault(Keys, candidate => candidate == type || type.IsAssignableFrom(candidate));
			}
			else {
				key = Enumerable.FirstOrDefault(Keys, candidate => candidate == type || candidate.IsSubclassOf(type));
			}
			// Unlike Is, a missing key or an entry of the wrong type yields an empty result
			// instead of throwing.
			if (key == null) 
				return default(T);
			
			var animator = this.GetMaybe(key);

			if(animator) {
				// A key that exists but whose list has been emptied by RemoveFromInteractiveList
				// also yields an empty result.
				if(animator.Value.FirstOrDefault() is T entity) {
					return entity;
				}
			}
			return default(T);
		}

		///<summary>Returns the list of found interactor of type T, if one is found.</summary>
		public List<T> Are<T>() where T : class {
			var convertedList = new List<T>();
			var keys = new List<Type>();
			Type type = typeof(T);
			if (type.IsInterface) {
				foreach(var key in Keys) {
					if (key == type || type.IsAssignableFrom(key)) {
						keys.Add(key);
					}
				}
			}
			else {
				foreach (var key in Keys) {
					if (key == type || key.IsSubclassOf(type)) {
						keys.Add(key);
					}
				}
			}
			// Collects every entry of every matching key, so a base type returns all its
			// subclasses together.
			foreach(var key in keys) {
				var list = this[key];
				foreach (var animator in list) {
					convertedList.Add(animator as T);
				}
			}
			return convertedList;
		}

		///<summary>Returns the list of found interactors of type T, that are exactly the Type T.
		///An empty list is returned if none are found.</summary>
		public List<T> Equals<T>() where T : SpriteAnimator {
			var type = typeof(T);
			// Matches the exact runtime type only; subclasses are not included.
			if (!this.TryGetValue(type, out var list)) {
				return new List<T>();
			}
			return list.Cast<T>().ToList();
		}

		public void AddToInteractiveList(SpriteAnimator animator) {
			var key = animator.GetType();
			// Keyed by runtime type, and the same animator is never listed twice under its key.
			if (!this.TryGetValue(key, out var list)) {
				this[key] = new List<SpriteAnimator>() { animator };
			}
			else if(!list.Contains(animator)) {
				list.Add(animator);
			}
		}

		public void RemoveFromInteractiveList(SpriteAnimator animator) {
			var key = animator.GetType();
			var list = this.GetMaybe(key);
			if (list) {
				// The key is kept even when its list becomes empty.
				list.Value.Remove(animator);
			}
		}
	}
}
