/*
 * Lets a UI slider turn the sun around a pivot about the world up axis, keeping the summed turn
 * within minAngle and maxAngle, and each frame turns every transform in xrqs to face horizontally
 * away from the sun in the handle's local space.
 */
using UnityEngine;
using UnityEngine.UI;
using CybeVan.Track;
using CybeVan.Core.Tool;

namespace CybeVan.Extension
{
	public class XrKDd:MonoBehaviour
	{


		[SerializeField]
		GameObject sun;
		[SerializeField]
		Transform sunRotation;
		[SerializeField]
		float minAngle;
		[SerializeField]
		float maxAngle;
		[SerializeField]
		Transform[] xrqs;

		ARHandle handle;

		[SerializeField]
		string sibleBar;

		private float updownSave = 0;
		private float uprotationangle = 0;


		void Awake() {

			handle = CybeVanTool.FindToParentComponent<ARHandle> (gameObject);

			Slider bar = GameObject.Find (sibleBar).GetComponentInChildren<Slider>();
			bar.minValue = minAngle;
			bar.maxValue = maxAngle;
			bar.value = 0;
			bar.onValueChanged.AddListener(v =>
				{
					// Slider change since the last event; e.g. with maxAngle 30 and updownSave 25,
					// moving from 0 to 10 gives rto 10, clamped to 5, and updownSave becomes 30.
					float rto=v-uprotationangle;

					if(rto>0) {

						if(updownSave+rto>=maxAngle) {
							rto=maxAngle-updownSave;
							updownSave=maxAngle;
						} else updownSave+=rto;

					} else {

						if(updownSave+rto<=minAngle) {
							rto=minAngle-updownSave;
							updownSave=minAngle;
					    } else updownSave+=rto;
					}

					sun.transform.RotateAround(sunRotation.transform.position, Vector3.up,rto);
					uprotationangle = v;
					CybeVanLogger.Log(rto);
			});
		}

		void Update() {

			Vector3 v= handle.transform.worldToLocalMatrix.MultiplyPoint (sun.transform.position);
			// Both points get one shared height, so each look direction stays level.
			v.y = handle.transform.localPosition.y;

			foreach (Transform xrq in xrqs) {
				Vector3 v1 = handle.transform.worldToLocalMatrix.MultiplyPoint (xrq.position);
				v1.y = handle.transform.localPosition.y;
				xrq.transform.localRotation = Quaternion.LookRotation (v1 - v);
			}
		}
	}
}
