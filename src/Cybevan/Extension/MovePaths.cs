/*
 * Moves an ARModel along a list of waypoints, one straight leg at a time, and supplies the
 * single-leg mover that ARModel also calls directly. Move starts a coroutine on the caller that
 * steps each leg inline, plays the wait animation during pauses, then invokes onMoveOverAction.
 * Each leg works in the scene handle's local space when one exists and ends early on a collider
 * notification.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CybeVan.Core;
using CybeVan.Core.Tool;
using CybeVan.Model;

namespace CybeVan.Extension
{
	/// <summary>
	/// 移动路径
	/// </summary>
	[AddComponentMenu("CybeVan/Extension/路径节点")]
	public class MovePaths:MonoBehaviour
	{
		/// <summary>
		/// A waypoint whose Y flag and MoveUseTime govern the leg leaving it; point 0's Y flag also
		/// governs the leg that reaches it.
		/// </summary>
		[Serializable]
		public class MovePath {


			[SerializeField]
			private Vector3 position;
			[SerializeField]
			private float waitTime;
			[SerializeField]
			private bool isMovePath;
			[SerializeField]
			private bool isLevelPath;
			[SerializeField]
			private float moveUseTime;

			[SerializeField]
			private bool isIngoreYPosition;

			public float MoveUseTime {
				get {
					return moveUseTime;
				}
				set {
					moveUseTime = value;
				}
			}

			public Vector3 Position {
				get {
					return position;
				}
				set {
					position = value;
				}
			}
			public float WaitTime {
				get {
					return waitTime;
				}
				set {
					waitTime = value;
				}
			}

			public bool IsIngoreYPosition {
				get {
					return isIngoreYPosition;
				}
			}

		}

		/// <summary>
		/// Shared by every caller of Move on this component and invoked once per finished pass with
		/// the model that finished; MoveToLoop replaces it.
		/// </summary>
		public Action<ARModel> onMoveOverAction;

		[SerializeField]
		List<MovePath> path=new List<MovePath>();

		private Coroutine moveCoroutine;

		/// <summary>
		/// 循环移动
		/// </summary>
		public Coroutine Move(MonoBehaviour mono,ARModel target) {
			return mono.StartCoroutine (move (target));
		}

		/// <summary>
		/// The list must hold at least one point, or indexing path[0] throws on the first step; the
		/// approach leg to point 0 is capped at 2 seconds.
		/// </summary>
		private IEnumerator move(ARModel target) {

			//移动到起始点				
			//每一段都在本协程里走，停止本协程即停止移动
			IEnumerator leg = MoveToPosition(target,path[0].Position,path[0].IsIngoreYPosition,-1,2f);
			while (leg.MoveNext ())
				yield return leg.Current;
			//等待一段时间
			if (path [0].WaitTime > 0) {

				if(target.AnimCollection.WaitAnim!=null)
					target.AnimCollection.WaitAnim.Play (true);
				yield return new WaitForSeconds (path [0].WaitTime);
			}

			// Leg i starts wherever the model stands and uses the previous point's settings; a
			// WaitTime of zero or less skips the pause.
			for (int i = 1; i < path.Count; i++) {
					
				//开始移动
				leg = MoveToPosition(target,path[i].Position,path[i-1].IsIngoreYPosition,-1,
					path [i-1].MoveUseTime);
				while (leg.MoveNext ())
					yield return leg.Current;

				//等待一段时间
				if (path [i].WaitTime > 0) {
					
					if(target.AnimCollection.WaitAnim!=null)
						target.AnimCollection.WaitAnim.Play (true);

					yield return new WaitForSeconds (path [i].WaitTime);
				}
			}

			if(onMoveOverAction!=null)
				onMoveOverAction(target);
		}
			

		/// <summary>
		/// 移动到指定位置
		/// </summary>
		public static IEnumerator MoveToPosition(ARModel target,Vector3 position,bool isIngoreY=true,float speed=-1,float useTime=-1,bool isLookPath=true) {
			
			// Set by the collision message so the loop stops where the model is, with no snap to
			// the end.
			bool isOverMove=false;

			GlobalSubject.AddRev (target, (s, f, a) => {
				if (f == ARModel.NotifyModelCollider) {
					isOverMove=true;
				}
			});

			//播放移动动画
			if(target.AnimCollection.MoveAnim!=null)
				target.AnimCollection.MoveAnim.Play (true);

			Transform tf=(target.Scene!=null && target.Scene.Handle!=null)?target.Scene.Handle.transform:null;

			// Start and end are converted into the handle's local space so the Y lock follows the
			// handle; each frame's point is converted back to world.
			Vector3 start=tf==null?target.transform.position:tf.worldToLocalMatrix.MultiplyPoint (target.transform.position);
			Vector3 end=tf==null?position:tf.worldToLocalMatrix.MultiplyPoint (position);

			//是否忽略Y轴的移动
			if (isIngoreY)
				end.y = start.y;

			//移动的时间，取最小的时间 (未设置时间时按速度计算)
			float time =Vector3.Distance (start, end) / 0.3f;
			// Distance over 0.3 units per second, shortened to useTime when that is positive and
			// smaller: distance 1.5 gives 5 seconds, or 2 with useTime 2.
			time = useTime > 0 && time > useTime ? useTime : time;

			CybeVanLogger.Log(time);

			float now = 0;

			//获取目标移动的方向
			Quaternion rotation = Quaternion.LookRotation (end - start);

			float rttime = 3 > time ? time : 3;

			//移动的过程
			while (now < time && !isOverMove) {

				Vector3 next=Vector3.zero;

				//开始旋转
				if (now < rttime)
					target.transform.localRotation = Quaternion.Lerp (target.transform.localRotation, rotation, now / rttime);

				//下一个点
				next=Vector3.Lerp (start, end, now / time);

				// now advances after the point is computed, so the first frame sits on start and
				// the last may stop short of end, which the snap below covers.
				now += Time.deltaTime;

				target.transform.position=tf==null?next:tf.localToWorldMatrix.MultiplyPoint(next);

				yield return 1;
			}

			//走完全程时停在终点
			if (!isOverMove)
				target.transform.position=tf==null?end:tf.localToWorldMatrix.MultiplyPoint(end);
				
			//停止移动动画
			if(target.AnimCollection.MoveAnim!=null)
				target.StopAnim (target.AnimCollection.MoveAnim.AnimName);
		}

		/// <summary>
		/// 获取两点之间的贝塞尔起始位置
		/// </summary>
		/// <param name="start">Start.</param>
		/// <param name="end">End.</param>
		/// <param name="b0">B0.</param>
		/// <param name="b1">B1.</param>
		/// <param name="t">The time component.</param>
		public static Vector3 GetBsrPoint(Vector3 start,Vector3 end,Vector3 b0,Vector3 b1,float t) {
			// Cubic Bezier weights (1-t)^3, 3t(1-t)^2, 3t^2(1-t) and t^3; at t = 0.5 they are
			// 0.125, 0.375, 0.375 and 0.125.
			float r = 1 - t;
			float oneSubtractTsqr = (1 - t) * (1 - t);
			float fir = oneSubtractTsqr * r;

			float tsqr = t * t;
			float thr = tsqr * t;

			return start * fir + 3 * t * oneSubtractTsqr * b0 + 3 * tsqr * b1 * r + thr * end;
		}

		public void OnDisable() {
			
		}
	}
}
