/*
 * Carries the movie meta data for one content item and stores it per item under content_meta_ plus
 * the uuid plus .xml, for example content_meta_abc.xml for uuid abc.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using PelriMex.util;

namespace PelriMex.data
{
    /// <summary>
	/// コンテンツ Movie レスポンス
	/// 
	/// [POST] /content_meta
	/// </summary>
    public class AContentMetaMovieResponse : AResponse
    {
        /// <summary>
		/// データ
		/// </summary>
        [JsonConverter(typeof(AJson.ObjectOrNullArrayConverter<MetaMovieData>))]
        public MetaMovieData data { get; set; }

        /// <summary>
        /// The image response builds the very same name, so the caller must know which type a uuid
        /// was saved as before loading it.
        /// </summary>
        public void Save(string uuid)
        {
            AUtil.WriteXml("content_meta_" + uuid + ".xml",this);
        }

        public static AContentMetaMovieResponse Load(string uuid)
        {
            return AUtil.LoadXml<AContentMetaMovieResponse>("content_meta_" + uuid + ".xml");
        }
    }
}
