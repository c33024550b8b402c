namespace ZallanexElectric.DtmGuiLibrary
{
    /// <summary>
    /// An error reported by the runtime or the custom GUI; true when it holds an error.
    /// </summary>
    public class ErrorItem
    {
        public ErrorItem(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }

        public static implicit operator bool(ErrorItem errorItem)
        {
            // A null item and an item with a null Message both count as no error.
            return ((object)errorItem != null) && (errorItem.Message != null);
        }
    }
}
