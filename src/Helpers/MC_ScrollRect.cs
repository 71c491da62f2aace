/*
 * Brings a field into view in a vertical ScrollRect by moving its content at once. The field ends
 * up at the viewport's middle height, unless that would pull an edge of the content inside the
 * viewport. ScrollToTarget uses a given element and ScrollToActive uses the field currently
 * selected in the field master's list holder; both cancel any earlier scroll first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GarneNo.Fields;

namespace GarneNo.Helpers
{
    public class MC_ScrollRect : MonoBehaviour
    {
        private ScrollRect Scroll;

        private void Start()
        {
            Scroll = transform.GetComponent<ScrollRect>();
        }

        /// <summary>
        /// The Vector2 is ignored; any scroll coroutine still running is stopped.
        /// </summary>
        public void StopAll(Vector2 v)
        {
            StopAllCoroutines();
        }

        public void ScrollToTarget(MC_UIElement targetField)
        {
            if (Scroll == null || targetField == null || targetField.FieldItem == null) return;
            
            RectTransform target = targetField.FieldItem.fieldObject.GetComponent<RectTransform>();
            StopAllCoroutines();

            StartCoroutine(ScrollTo(target));
        }

        public void ScrollToActive()
        {
            if (Scroll == null || MC_FieldMaster._instance.GetListFieldHolder().CurrentlySelectedField == null) return;
            RectTransform target = MC_FieldMaster._instance.GetListFieldHolder().CurrentlySelectedField.FieldItem.fieldObject.GetComponent<RectTransform>();
            StopAllCoroutines();

            StartCoroutine(ScrollTo(target));
        }

        IEnumerator ScrollTo(RectTransform target)
        {
            //Get the viewport corners
            Canvas.ForceUpdateCanvases();
            Vector3[] viewportCorners = new Vector3[4];
            // World corners come bottom-left, top-left, top-right, bottom-right, so the midpoint
            // of corners 0 and 1 gives the viewport's middle height.
            Scroll.viewport.GetWorldCorners(viewportCorners);
            //Calculate the middle point coordinates
            var centerOfViewport = ((viewportCorners[1] - viewportCorners[0]) / 2) + viewportCorners[0];

            //Store the cordinates that we want to move toward
            var moveCenter = centerOfViewport.y - target.transform.position.y;

            Vector3 dest = new Vector3(0, moveCenter, 0f);

            //We need to check if moving to our middle point doesn't 
            //go beyond our upper threshold (it would show blank space at the bottom)  
            Vector3[] contentCorners = new Vector3[4];
            Scroll.content.GetWorldCorners(contentCorners);

            // Clamps the move. If the content's top would drop below the viewport's top, the tops
            // are aligned; otherwise, if its bottom would rise above the viewport's bottom, the
            // bottoms are aligned. For example, with the content's top at 100, equal to the
            // viewport's, and a target at 80 against a middle of 50, dest is -30. Since 100 - 30
            // is below 100, dest becomes 0 and nothing moves.
            if (contentCorners[1].y + dest.y < viewportCorners[1].y)
            {
                dest.y = viewportCorners[1].y - contentCorners[1].y;
            }
            else if (contentCorners[0].y + dest.y > viewportCorners[0].y)
            {
                dest.y = viewportCorners[0].y - contentCorners[0].y;
            }

            var newLocation = Scroll.content.transform.position + dest;

            Scroll.content.transform.position = newLocation;
            // All the work is done before the first yield, so the move finishes in the frame the
            // coroutine starts.
            yield break;
        }

    }
}
