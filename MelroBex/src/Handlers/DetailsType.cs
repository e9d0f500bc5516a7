namespace MelroBex.Handlers
{
    /// <summary>
    /// Which details an element handler's GetInfo and SetInfo work on; its values are the native core's.
    /// </summary>
    public enum DetailsType
    {
    }
}
