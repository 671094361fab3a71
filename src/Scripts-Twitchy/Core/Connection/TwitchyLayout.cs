/*
 * Lays items out along a straight line taken from template position objects. The first
 * AcceptSetItems call runs Set, which records the first template's local position and the average
 * step between first and last templates and may hide the templates; each item then goes to start
 * plus index times that step.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Twitchy{
    public class TwitchyLayout : TwitchyIterator {
        [SerializeField]
        protected List<GameObject> positions = null;
        protected Vector3 startPos;
        protected Vector3 averageDistanceBetweenItems;
        [SerializeField]
        protected List<GameObject> items = null;
		[SerializeField]
		protected bool isWillHideTemplate = true;

		public Vector3 AverageDistanceBetweenItems{
			get{ return averageDistanceBetweenItems; }
		}

        public List<GameObject> Items{
            get{return items;}
        }

        protected override void Set() {
            if (isSet) return;
            isSet = true;
            MemorizeTemplate();
        }

        /// <summary>
        /// Only the first and last templates count. E.g. four templates with the last at x=30 and
        /// the first at 0 give a step of 10. With one template the step divides by zero; with none
        /// the index throws.
        /// </summary>
        protected void MemorizeTemplate() {
            averageDistanceBetweenItems = (positions[positions.Count - 1].transform.localPosition - positions[0].transform.localPosition) / (positions.Count - 1);
            startPos = positions[0].transform.localPosition;
			if (isWillHideTemplate) {
				for (int i = 0; i < positions.Count; i++) {					
					positions [i].SetActive (false);
				}
			}
        }

        public void AcceptSetItems(List<GameObject> _items) {
            Set();            
			items = _items;
            for (int i = 0; i < Items.Count; i++) {				
                // Sets localPosition, so the spacing holds in each item's parent space, as it did
                // for the templates.
                Items[i].transform.localPosition = startPos + i * averageDistanceBetweenItems;
            }
        }        
    }
}
