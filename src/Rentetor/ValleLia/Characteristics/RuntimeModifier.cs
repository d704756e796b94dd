namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// A characteristic modifier made in code for the duration of an action (a range cap, a damage
    /// bonus computed from surge, ...). It has no asset, so saves do not keep it.
    /// </summary>
    public class RuntimeModifier
    {
        public RuntimeModifier(Characteristic characteristic, ModifierImplementation.EModifierOperation operation, int value)
        {
            Characteristic = characteristic;
            Modifier = new ModifierImplementation(operation, value);
        }

        public Characteristic Characteristic { get; }
        public ModifierImplementation Modifier { get; }
    }
}
