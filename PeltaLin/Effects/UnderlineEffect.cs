/*
 * Resolves to the platform effect registered under the id "Example.UnderlineEffect".
 */
using Xamarin.Forms;

namespace PeltaLin.Effects
{
    public class UnderlineEffect : RoutingEffect
    {
        public const string EffectNamespace = "Example";
        public UnderlineEffect() : base($"{EffectNamespace}.UnderlineEffect") { }
    }
}
