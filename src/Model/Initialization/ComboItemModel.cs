namespace welvitec.Setup.Model.Initialization
{
    /// <summary>
    /// Combo box entry: a display text and the value it stands for.
    /// </summary>
    public class ComboItemModel<T>
    {
        public ComboItemModel(string text, T tag)
        {
            Text = text;
            Tag = tag;
        }

        public string Text { get; private set; }
        public T Tag { get; private set; }
    }
}
