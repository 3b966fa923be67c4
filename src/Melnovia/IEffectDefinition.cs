namespace Melnovia
{
    /// <summary>
    /// One multiplier of the BonusManagerBase: EffectAmount is the factor (1 = no effect);
    /// UpdateTo returns true when the amount changed.
    /// </summary>
    public interface IEffectDefinition
    {
        int EffectIndex { get; }

        int EffectCategory { get; }

        double EffectAmount { get; }

        bool UpdateTo(double absTimeInGame);
    }
}
