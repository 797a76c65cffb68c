/*
 * UI entry for an Effect, set up by Init with an EffectType and refreshed by UpdateEffect.
 */
namespace BrandNewUI
{
	public interface IEffectUI
	{
		string ID { get; }

		float Progress { get; }

		void Init(Effect effect, EffectType type);

		void UpdateEffect(Effect effect);

		void Delete();
	}
}
