namespace EvsaLix
{
    /// <summary>
    /// Event handler whose asynchronous work the raiser can wait for: the handler registers it
    /// with <see cref="AsyncEventArgs.HandleAsync"/>.
    /// </summary>
    public delegate void AsyncEventHandler<in TEventArgs>(object sender, TEventArgs e);
}
