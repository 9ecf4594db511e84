/*
 * A routing effect; these shadow settings are applied by the platform effect registered under the
 * id passed to the base.
 */
using Xamarin.Forms;

namespace PelriMex.util
{
	public class ShadowEffect : RoutingEffect
	{
		public float Radius { set; get; }
		public Color Color { set; get; }
		public float DistanceX { set; get; }
		public float DistanceY { set; get; }
		public ShadowEffect() : base("MyCompany.ShadowEffect") {
		}
	}
}
