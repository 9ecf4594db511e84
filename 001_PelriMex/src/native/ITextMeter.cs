using System;

namespace PelriMex.native
{
	/// <summary>
	/// テキストのサイズを取得
	/// </summary>
	public interface ITextMeter
	{
		/// <summary>
		/// 表示幅を取得
		/// </summary>
		double MeasureTextSize(String text, double width, double fontSize, string fontName = null);
	}
}
