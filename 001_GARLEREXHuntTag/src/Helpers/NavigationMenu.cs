namespace GARLEREX.HuntTag.Helpers
{
    /// <summary>
    /// Pages reached from a page's toolbar; the name is passed as the query key.
    /// </summary>
    public enum NavigationMenu
    {
        HelpPage
    }
}
