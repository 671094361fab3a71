using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Twitchy.Math;
namespace Twitchy{
	// A TwitchyLayout whose row of items scrolls: the focused item sits at the layout's start position, and the
	// others follow at the layout's spacing. Movers (objects elsewhere, e.g. in another canvas) move with the items.
	public class TwitchyScroller : TwitchyLayout {
		[SerializeField]
		protected float focusTime = 0.3f;
		[SerializeField]
		protected List<GameObject> movers = new List<GameObject>();

		protected int itemsCount;
		protected List<GameObject> createdItems = new List<GameObject>();
		protected int currentFocusButtonIndex;
		protected int requestedFocusButtonIndex;
		protected Coroutine focusRoutine;

		// The items' move in the layout's local space, each time they move.
		public Action<Vector3> onItemMove;
		// When the items come to rest on a requested item.
		public Delegate.VoidDelegate onItemFocused;

		public List<GameObject> Movers{
			get{ return movers; }
		}

		public Vector3 AvarageWorldDistanceBetweenItems{
			get{ return transform.TransformVector(AverageDistanceBetweenItems); }
		}

		public int RequestedFocusButtonIndex{
			get{ return requestedFocusButtonIndex; }
		}

		// Setting it moves the items there at once.
		public int CurrentFocusButtonIndex{
			get{ return currentFocusButtonIndex; }
			set{
				StopFocusing();
				int index = ClampIndex(value);
				MoveItems(startPos - Items[index].transform.localPosition);
				currentFocusButtonIndex = index;
				requestedFocusButtonIndex = index;
			}
		}

		// The number of items to make from the template (the first position) when the scroller is set.
		public void SetItemsCount(int _count){
			itemsCount = _count;
			if (isSet) {
				CreateItems();
			}
		}

		// Lays the given items out and focuses one of them at once.
		public void AcceptDeploy(List<GameObject> _items, int _focusIndex){
			AcceptSetItems(_items);
			StopFocusing();
			currentFocusButtonIndex = ClampIndex(_focusIndex);
			requestedFocusButtonIndex = currentFocusButtonIndex;
			AcceptResetItemsVisualPos();
		}

		public void AcceptMoveInLocalSpace(Vector3 _delta){
			AcceptMoveItemsInLocalSpace(_delta);
		}

		// Moves the items (and movers) by _delta; within the boundary, the first and last items go no further than the focus point.
		public void AcceptMoveItemsInLocalSpace(Vector3 _delta, bool _isWithinBoundary = true){
			if (Items == null || Items.Count == 0) {
				return;
			}
			if (_isWithinBoundary && AverageDistanceBetweenItems != Vector3.zero) {
				Vector3 dir = AverageDistanceBetweenItems.normalized;
				float firstAlong = Vector3.Dot(Items[0].transform.localPosition - startPos, dir);
				float newFirstAlong = firstAlong + Vector3.Dot(_delta, dir);
				float minAlong = -(Items.Count - 1) * AverageDistanceBetweenItems.magnitude;
				float clampedAlong = Mathf.Clamp(newFirstAlong, minAlong, 0f);
				_delta += dir * (clampedAlong - newFirstAlong);
			}
			MoveItems(_delta);
		}

		// Scrolls the items over focusTime until the requested one is at the focus point, then calls back.
		public void SetRequestedFocusButtonIndex(int _index, Delegate.VoidDelegate _callback){
			StopFocusing();
			requestedFocusButtonIndex = ClampIndex(_index);
			focusRoutine = StartCoroutine(FocusItem(requestedFocusButtonIndex, _callback));
		}

		// The index of the item nearest to the focus point.
		public int GetClosestItemIdx(){
			int closest = 0;
			float smallestDistance = float.MaxValue;
			for (int i = 0; i < Items.Count; i++) {
				float distance = (Items[i].transform.localPosition - startPos).magnitude;
				if (distance < smallestDistance) {
					smallestDistance = distance;
					closest = i;
				}
			}
			return closest;
		}

		// Puts every item back on its place for the current focus.
		public void AcceptResetItemsVisualPos(){
			for (int i = 0; i < Items.Count; i++) {
				Items[i].transform.localPosition = startPos + (i - currentFocusButtonIndex) * AverageDistanceBetweenItems;
			}
		}

		protected override void Set() {
			if (isSet) return;
			base.Set();
			if (itemsCount > 0) {
				CreateItems();
			}
		}

		protected void CreateItems(){
			for (int i = 0; i < createdItems.Count; i++) {
				if (createdItems[i] != null) {
					Destroy(createdItems[i]);
				}
			}
			createdItems = new List<GameObject>();
			GameObject template = positions[0];
			for (int i = 0; i < itemsCount; i++) {
				GameObject item = Instantiate(template, template.transform.parent, false);
				item.SetActive(true);
				createdItems.Add(item);
			}
			AcceptDeploy(createdItems, 0);
		}

		protected IEnumerator FocusItem(int _index, Delegate.VoidDelegate _callback){
			Vector3 totalMove = startPos - Items[_index].transform.localPosition;
			Vector3 moved = Vector3.zero;
			float timePassed = 0f;
			while (timePassed < focusTime) {
				Vector3 target = totalMove * MathGeneral.Smooth(0f, 1f, timePassed / focusTime);
				MoveItems(target - moved);
				moved = target;
				yield return null;
				timePassed += Time.deltaTime;
			}
			MoveItems(totalMove - moved);
			currentFocusButtonIndex = _index;
			focusRoutine = null;
			Delegate.SafeCall(onItemFocused);
			Delegate.SafeCall(_callback);
		}

		protected void MoveItems(Vector3 _delta){
			for (int i = 0; i < Items.Count; i++) {
				Items[i].transform.localPosition += _delta;
			}
			Vector3 worldDelta = transform.TransformVector(_delta);
			for (int i = 0; i < movers.Count; i++) {
				if (movers[i] != null) {
					movers[i].transform.position += worldDelta;
				}
			}
			if (onItemMove != null) {
				onItemMove(_delta);
			}
		}

		protected void StopFocusing(){
			if (focusRoutine != null) {
				StopCoroutine(focusRoutine);
				focusRoutine = null;
			}
		}

		protected int ClampIndex(int _index){
			return Mathf.Clamp(_index, 0, Mathf.Max(0, Items.Count - 1));
		}
	}
}
