/*
 * Plain pair of a currency type name and an amount, both set through the constructor.
 */
namespace IdleRocket
{
    public class CurrencyDefinition
    {
        public string Type;
        public double Amount;

        public CurrencyDefinition(string type, double amount)
        {
            this.Type = type;
            this.Amount = amount;
        }
    }
}
