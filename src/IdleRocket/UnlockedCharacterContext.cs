/*
 * Holds the bindable values for one unlocked-character entry, such as its name, rarity, icon,
 * background, amount and whether the unlock is new. All of them are set once in the constructor
 * from the caller's values and exposed through properties. The parent game context is stored
 * alongside, and the per-frame update does nothing.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class UnlockedCharacterContext : UpdatedContext
    {
        private IdleRocketGameContext parentContext;
        private readonly BoolProperty newUnlockProperty = new BoolProperty();
        private readonly Property<string> nameProperty = new Property<string>();
        /// <summary>
        /// This field, named simply Property, backs the Icon property.
        /// </summary>
        private readonly Property<string> Property = new Property<string>();
        private readonly Property<string> backgroundProperty = new Property<string>();
        private readonly Property<int> amountProperty = new Property<int>();
        private readonly Property<string> rarityProperty = new Property<string>();

        /// <summary>
        /// The arguments are copied into properties as given, and no value is looked up or
        /// localized here.
        /// </summary>
        public UnlockedCharacterContext(string name, string rarity, string icon, string background, bool newUnlock, int amount, IdleRocketGameContext context)
        {
            this.Name = name;
            Rarity = rarity;
            Icon = icon;
            Background = background;
            // NewUnlock and Amount are plain values from the caller; nothing here changes them
            // after construction.
            NewUnlock = newUnlock;
            Amount = amount;
            parentContext = context;
        }

        public bool NewUnlock
        {
            get { return this.newUnlockProperty.Value; }
            set { this.newUnlockProperty.Value = value; }
        }

        public string Name
        {
            get { return this.nameProperty.Value; }
            set { this.nameProperty.Value = value; }
        }

        public string Icon
        {
            get { return this.Property.Value; }
            set { this.Property.Value = value; }
        }

        public string Background
        {
            get { return this.backgroundProperty.Value; }
            set { this.backgroundProperty.Value = value; }
        }

        public int Amount
        {
            get { return this.amountProperty.Value; }
            set { this.amountProperty.Value = value; }
        }

        public string Rarity
        {
            get { return this.rarityProperty.Value; }
            set { this.rarityProperty.Value = value; }
        }

        public override void Update(float elapsed)
        {
            
        }
    }
}
