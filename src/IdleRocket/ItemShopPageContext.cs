/*
 * Base for shop pages: it stores the shop context and game for subclasses, hands the shop context
 * to items, and forwards IAP shop requests to it.
 */
using Melnovia;

namespace IdleRocket
{
    public class ItemShopPageContext : UpdatedContext
    {
        protected ItemShopContext shopContext;
        protected IdleRocketGame game;

        public ItemShopPageContext(ItemShopContext parentContext,IdleRocketGame game)
        {
            this.game = game;
            shopContext = parentContext;
        }

        /// <summary>
        /// With no arguments, this requests the "Premium" section with an amount of 0.
        /// </summary>
        public void DisplayIapShop(string type = "Premium", int amount = 0)
        {
            shopContext.DisplayIapShop(type, amount);
        }
        
        public ItemShopContext GetShopContext()
        {
            return shopContext;
        }

        public override void Update(float elapsed)
        {
        }
    }
}
