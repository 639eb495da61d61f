namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// A message for the alert bar; it stays until whoever showed it takes it down.
    /// </summary>
    public sealed class AlertMessage
    {
        private AlertMessage(string text, AlertSeverity severity)
        {
            Text = text;
            Severity = severity;
        }

        public string Text { get; }

        public AlertSeverity Severity { get; }

        public static AlertMessage Create(string text, AlertSeverity severity) => new AlertMessage(text, severity);
    }
}
