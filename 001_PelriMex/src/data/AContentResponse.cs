/*
 * Carries the detail of one content item and stores it under content_ plus that item's uuid plus
 * .xml.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using PelriMex.util;

namespace PelriMex.data
{
    /// <summary>
	/// コンテンツ情報詳細レスポンス
	/// 
	/// [POST] /content
	/// </summary>
    public class AContentResponse : AResponse
    {
        /// <summary>
		/// コンテンツ詳細データ
		/// </summary>
        public ContentData data { get; set; }

        /// <summary>
        /// The name is taken from data.uuid, so data must be set before saving. Load(data.uuid)
        /// then builds the same name.
        /// </summary>
        public void Save()
        {
            AUtil.WriteXml("content_" + (this.data.uuid) + ".xml",this);
        }

        public static AContentResponse Load(string uuid)
        {
            return AUtil.LoadXml<AContentResponse>("content_" + uuid + ".xml");
        }
    }
}
