/*
 * Places this object at fraction distance along the line from startPoint to endPoint, every frame
 * and in edit mode too; 0.5 puts it at the midpoint.
 */
using UnityEngine;

namespace PelraTro.UiWindows.ConfigViewSofa
{
	[ExecuteInEditMode]
	public class DistanceToPoint : MonoBehaviour
	{
		[SerializeField, Range(0.2f, 1f)] private float distance;
		[SerializeField] private Transform startPoint;
		[SerializeField] private Transform endPoint;

		void Update()
		{
			var newPos = Vector3.Lerp(startPoint.position, endPoint.position, distance);
			transform.position = newPos;
		}

		public void SetDistance(float distance)
		{
			this.distance = distance;
			Update();
		}
	}
}
