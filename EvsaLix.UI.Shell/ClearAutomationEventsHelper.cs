namespace EvsaLix.UI.Shell
{
    /// <summary>
    /// Whether the program runs under UI test automation; the shell then clears the automation
    /// event listeners WPF keeps for each closed lightbox, which would otherwise pile up over a
    /// long test run.
    /// </summary>
    public static class ClearAutomationEventsHelper
    {
        public static bool UITestingEnabled { get; set; }

        internal static void ClearIfTesting()
        {
            if (UITestingEnabled)
            {
                System.Windows.Automation.Automation.RemoveAllEventHandlers();
            }
        }
    }
}
