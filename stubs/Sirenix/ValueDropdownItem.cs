// Stand-in for Odin Inspector's ValueDropdownItem<T> (Sirenix.OdinInspector): one entry of an inspector dropdown, a
// shown text and the value it picks.
namespace Sirenix.OdinInspector
{
    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;

        public ValueDropdownItem(string text, T value)
        {
            Text = text;
            Value = value;
        }

        public override string ToString() => Text ?? (Value?.ToString() ?? "");
    }
}
