namespace Telerik.MobileTesting.Extension.CommandHandlers
{
    /// <summary>
    /// Result of a command executed inside the web browser.
    /// </summary>
    public class ExecuteCommandResult
    {
        /// <summary>
        /// Set to true once the agent's executeMessage call returns, even if the script itself
        /// reported an error.
        /// </summary>
        public bool Success { get; set; }

        public string Result { get; set; }
    }
}
