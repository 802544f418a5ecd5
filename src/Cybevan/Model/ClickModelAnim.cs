/*
 * Plays playClip on the ARModel found from this object when a click lands on an object that
 * resolves to this component, listening to ARStandInput clicks only while enabled.
 */
using UnityEngine;
using CybeVan.Core.Input;
using CybeVan.Core.Tool;
using CybeVan.Track;

namespace CybeVan.Model
{
	/// <summary>
	/// 点击模型播放动画
	/// </summary>
	public class ClickModelAnim:MonoBehaviour
	{
		[SerializeField]
		AnimationClip  playClip;

		void Start ()
		{
			
		}

		void Update ()
		{
			
		}

		/// <summary>
		/// 禁用播放
		/// </summary>
		public void OnDisable() {
			// Unsubscribing here stops disabled or destroyed components from reacting to clicks.
			ARStandInput.Instance.OnClickObject-=ClickObject;
		}

		/// <summary>
		/// 使用播放
		/// </summary>
		public void OnEnable() {
			ARStandInput.Instance.OnClickObject+=ClickObject;
		}

		/// <summary>
		/// 点击物体
		/// </summary>
		/// <param name="gameObject">物体.</param>
		/// <param name="position">位置.</param>
		private void ClickObject(GameObject gameObject,Vector2 position) {

			// Every enabled instance receives each click, so this check lets only the instance
			// found from the clicked object respond.
			ClickModelAnim model = CybeVanTool.FindToParentComponent<ClickModelAnim>(gameObject);
			if (model == this) {
				if (playClip != null) {

					ARModel arModel = CybeVanTool.FindToParentComponent<ARModel> (this.gameObject);

					if (arModel != null)
						arModel.PlayAnim (playClip);
				}
			}
		}
	}
}
