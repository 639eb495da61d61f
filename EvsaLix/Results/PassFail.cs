namespace EvsaLix.Results
{
    /// <summary>
    /// How a result value stands against its limits. None: the result has no limits; NotSet: not
    /// judged yet; Disabled: the result is off.
    /// </summary>
    public enum PassFail
    {
        None,
        NotSet,
        Disabled,
        Pass,
        Fail,
        Undefined,
    }
}
