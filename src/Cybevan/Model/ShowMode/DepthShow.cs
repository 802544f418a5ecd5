/*
 * Shows a model by raising it from one model-height below its position to its position, over time
 * seconds, while a copy of depthCube scaled to the model's size sits underneath; the copy is
 * destroyed at the end. Work happens in the scene handle's local space, and nothing happens
 * without a handle.
 */
using UnityEngine;
using System;
using System.Collections;
using CybeVan.Core;
using CybeVan.Core.Tool;
using System.Collections.Generic;
using CybeVan.GeneralControl;
using Object = UnityEngine.Object;
using CybeVan.Core.Input;
using CybeVan.Track;
using CybeVan.Scene;


namespace CybeVan.Model.ShowMode
{
	/// <summary>
	/// 景深出现模式
	/// </summary>
#pragma warning disable 0618
    public class DepthShow:Show
	{

		/// <summary>
		/// Held in a field so Quit can destroy the copy if the show is interrupted.
		/// </summary>
		Transform cube=null;

		public override IEnumerator ShowModel (MonoBehaviour mono,ARModel model,GameObject depthCube,float time)
		{
			if (model.Scene== null || model.Scene.Handle==null)
				yield break;

			Transform tf=model.Scene!=null ?model.Scene.Handle.transform:model.gameObject.transform;
			Vector3 modelPosition = tf.transform.worldToLocalMatrix.MultiplyPoint(model.gameObject.transform.position);
			Vector3 center;
			Vector3 size;
			CybeVanTool.GetObjectSize (model.gameObject, out size, out center);

			// World height is divided by the handle's Y scale to get local units: height 2 with
			// scale 0.5 drops the model 4 and centres the cube 2 below.
			Vector3 downPosition = modelPosition + new Vector3 (0, -size.y / tf.localScale.y, 0);
			Vector3 cubePosition = modelPosition + new Vector3 (0, -size.y / tf.localScale.y / 2, 0);

			cube = GameObject.Instantiate (depthCube).transform;
			cube.gameObject.SetActive (true);
			//地板的动态调整效果
			cube.transform.localScale = new Vector3 (cube.transform.localScale.x * size.x,cube.transform.localScale.y*size.y,cube.transform.localScale.z*size.z);
			cube.position = tf.localToWorldMatrix.MultiplyPoint (cubePosition);
				
			model.transform.position = tf.localToWorldMatrix.MultiplyPoint(downPosition);
				
			//往上移
			float now = 0;
			while (now < time) {
				model.transform.position=tf.localToWorldMatrix.MultiplyPoint( Vector3.Lerp (downPosition, modelPosition, now / time));
				now += Time.deltaTime;
				yield return 1;
			}
			model.transform.position = tf.localToWorldMatrix.MultiplyPoint(modelPosition);

			GameObject.Destroy (cube.gameObject);
			cube = null;
		}

		public override void Quit () {
			if (cube != null) {

				GameObject.Destroy (cube.gameObject);
				cube = null;
			}
		}

	}
#pragma warning restore 0618

}
