/*
 * Grows a model from zero to its starting local scale over time seconds, one step per frame.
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
#pragma warning disable 0618
    /// <summary>
    /// 缩放出现模式
    /// </summary>
    public class ScaleShow:Show
	{
		public override IEnumerator ShowModel (MonoBehaviour mono,ARModel model,GameObject depthCube,float time)
		{
			Vector3 scale = model.transform.localScale;
			//缩放级
			float nscale = 0;
			float now = 0;
			while (now < time) {
				nscale = Mathf.Lerp (0, 1, now / time);
				model.transform.localScale = new Vector3 (scale.x * nscale, scale.y * nscale, scale.z * nscale);
				now += Time.deltaTime;
				yield return 1;
			}
			// Restores the exact starting scale, since the last step stops short of 1.
			model.transform.localScale = scale;
		}

		public override void Quit (){
		}
	}
#pragma warning restore 0618

}
