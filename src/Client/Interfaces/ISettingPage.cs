namespace Client.Interfaces
{
    /// <summary>
    /// A page of a settings window; Save puts its fields in the entry and refuses (false) when a field is not valid.
    /// </summary>
    public interface ISettingPage
    {
        bool Save();
    }

    /// <summary>
    /// A page that follows the options other pages change (e.g. the credential source).
    /// </summary>
    public interface IOptionChangeAware
    {
        /// <summary>
        /// Receives the option's name and its new value.
        /// </summary>
        void OptionChanged(string optionName, object option);
    }

    /// <summary>
    /// A window that hands the option changes of one page to the others.
    /// </summary>
    public interface IOptionChangeDispatcher
    {
        /// <summary>
        /// sender is the page whose option changed.
        /// </summary>
        void DispatchSignal(object sender, string optionName, object option);
    }
}
