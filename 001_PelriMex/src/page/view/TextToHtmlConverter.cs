/*
 * Turns a bound value's text into a FormattedString made of plain spans and tappable link spans,
 * one link span for each URL the pattern finds. Convert walks the matches in order, keeping
 * textIndex at the end of the last consumed match. It passes each piece to CreateSpan, which
 * attaches the shared _navigationCommand only to pieces that carry a link. A tapped link opens
 * only after the user confirms in a popup. If anything throws, including ToString on a null value,
 * the input goes back unconverted.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using System.Windows.Input;
using Xamarin.Essentials;
using PelriMex.util;

namespace PelriMex.page.view
{
    /// <summary>
    /// 文字列中のURLをリンクにするコンバーター
    /// </summary>
    public class TextToHtmlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var text = value.ToString();
                // Start of the text not yet emitted. For a 19-character text with an 11-character
                // URL at index 4, the first 4 characters become a plain span, then the link, and
                // textIndex becomes 4 + 11 = 15, leaving the last 4 characters for the tail.
                var textIndex = 0;

                // マッチしたURLリスト
                var matches = Regex.Matches(text, @"s?https?://[-_.!~*'()a-zA-Z0-9;/?:@&=+$,%#]+");

                var result = new FormattedString();
                foreach (Match match in matches)
                {
                    // マッチしたURLの前の文字列取得
                    var before = text.Substring(textIndex, match.Index - textIndex);
                    // When a match starts exactly at textIndex, as when the text begins with a URL
                    // or two URLs touch, before is empty and an empty plain span is still added.
                    result.Spans.Add(CreateSpan(new StringSection { Link = null, Text = before }));

                    // URL取得
                    result.Spans.Add(CreateSpan(new StringSection { Link = match.Value, Text = match.Value }));

                    textIndex = match.Index + match.Value.Length;
                }

                // URLがない場合のそのまま返却
                if (matches.Count == 0)
                {
                    result.Spans.Add(CreateSpan(new StringSection { Text = text }));
                }
                else if (textIndex < text.Length)
                {
                    // 最後のURLの後の文字列取得
                    var last = text.Substring(textIndex);
                    result.Spans.Add(CreateSpan(new StringSection { Link = null, Text = last }));
                }

                return result;
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// スパンを作成
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        private Span CreateSpan(StringSection section)
        {
            var span = new Span() { Text = section.Text };
            if (!string.IsNullOrEmpty(section.Link))
            {
                // リンク作成
                span.GestureRecognizers.Add(new TapGestureRecognizer { Command = _navigationCommand, CommandParameter = section.Link });
                span.TextColor = Color.Blue;
                span.TextDecorations = TextDecorations.Underline;
            }

            return span;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// One command per converter instance serves every link span it creates, and the URL
        /// arrives as the parameter. The task from Launcher.OpenAsync is discarded, so the command
        /// does not wait for the launch.
        /// </summary>
        private ICommand _navigationCommand = new Command<string>(async (url) =>
        {
            if (await PopupControl.OkCancelAlert("リンクを開く", "「" + url + "」を開きますか？", "OK", "キャンセル"))
            {
                _ = Launcher.OpenAsync(url);
            }
        });

        public class StringSection
        {
            public string Text { get; set; }
            public string Link { get; set; }
        }
    }
}
