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
using UnityEngine.UI;

namespace CybeVan.Model.ShowMode
{
	/// <summary>
	/// 模型显示
	/// </summary>
#pragma warning disable 0618
	public abstract class Show
	{
		/// <summary>
		/// 模型展示
		/// </summary>
		/// <param name="model">Model.</param>
		public abstract IEnumerator ShowModel (MonoBehaviour mono,ARModel model,GameObject depthCube,float time);
		/// <summary>
		/// 展示退出
		/// </summary>
		public abstract void Quit();
	}
#pragma warning restore 0618
}
