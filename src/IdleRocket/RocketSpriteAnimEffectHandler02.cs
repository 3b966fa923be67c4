/*
 * Empty subtype of RocketSpriteAnimEffectHandler, used for the DrillingSprite02 handler field.
 */
namespace IdleRocket {
	public class RocketSpriteAnimEffectHandler02 : RocketSpriteAnimEffectHandler {}	
}
