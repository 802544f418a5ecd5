namespace CybeVan.Model.ShowMode
{
    /// <summary>
    /// 展示模式工厂
    /// </summary>
#pragma warning disable 0618
	public class ShowFactory
	{
		/// <summary>
		/// 获取指定的Mode模式
		/// </summary>
		/// <returns>The get.</returns>
		/// <param name="mode">Mode.</param>
		public static Show Get(ShowMode mode) {
			switch (mode) {
			case ShowMode.Scale:
				return new ScaleShow ();
			case ShowMode.DepthShow:
				return new DepthShow ();
			default:
				return null;
			}
		}

		/// <summary>
		/// 展示枚举
		/// </summary>
		public enum ShowMode
		{
			/// <summary>
			/// 无展示
			/// </summary>
			Node,
			/// <summary>
			/// 物体放大出现
			/// </summary>
			Scale,
			/// <summary>
			/// 景深.
			/// </summary>
			DepthShow,
		}
	}
#pragma warning restore 0618
}
